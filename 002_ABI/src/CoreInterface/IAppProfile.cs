using System;
using System.Runtime.InteropServices;
using WinRT;
using WinRT.Interop;
using System.Collections.Generic;

namespace CoreInterface
{
    [global::WinRT.WindowsRuntimeType("CoreInterface")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(ABI.CoreInterface.AppProfile))]
    [ABI.CoreInterface.AppProfileRcwFactory]
    [global::WinRT.ProjectedRuntimeClass(typeof(global::CoreInterface.IAppProfile))]
    public sealed partial class AppProfile :
        global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider
    {
        /// <summary>
        /// Falls back to the native object when _inner is unset, which happens when it is built
        /// through the IWinRTObject path.
        /// </summary>
        private IntPtr ThisPtr => _inner != null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;

        private global::WinRT.IObjectReference _objRef_global__CoreInterface_IAppProfile => _inner;
        private static global::WinRT.IObjectReference _objRef_global__CoreInterface_AppProfile
        {
            get
            {
                // Cached factories are tied to a COM context; a cached one from another apartment
                // is discarded and fetched again.
                var _objRef = ___objRef_global__CoreInterface_AppProfile;
                if (_objRef is not null && _objRef.IsInCurrentContext) return _objRef;
                // Two threads can race here, and each may store its own factory; the last write
                // wins, which is harmless.
                return ___objRef_global__CoreInterface_AppProfile = global::WinRT.ActivationFactory.Get("CoreInterface.AppProfile");
            }
        }public AppProfile()
        {
            // Activates a new native instance and keeps only the IAppProfile interface reference.
            _inner = ABI.WinRT.Interop.IActivationFactoryMethods.ActivateInstanceUnsafe(_objRef_global__CoreInterface_AppProfile, ABI.CoreInterface.IAppProfileMethods.IID);
            // Registering maps the native pointer back to this wrapper, so later marshaling
            // returns the same managed object.
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface(this, ThisPtr);
            // The false flag passed here controls aggregation handling; this class is sealed and
            // is never aggregated.
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }

        public static AppProfile FromAbi(IntPtr thisPtr)
        {
            // A zero pointer becomes null instead of a wrapper, so callers must check the result.
            if (thisPtr == (nint)0)
            {
                return null;
            }
            return global::WinRT.MarshalInspectable<AppProfile>.FromAbi(thisPtr);
        }

        /// <summary>
        /// Used by the RCW factory; it queries the existing object for IAppProfile, which throws if
        /// that interface is unsupported.
        /// </summary>
        internal AppProfile(global::WinRT.IObjectReference objRef)
        {
            _inner = objRef.As(ABI.CoreInterface.IAppProfileMethods.IID);
        }

        /// <summary>
        /// Identity is native pointer equality: two wrappers for the same native object are equal,
        /// and two nulls are also equal.
        /// </summary>
        public static bool operator ==(AppProfile x, AppProfile y) => (x?.ThisPtr ?? default) == (y?.ThisPtr ?? default);
        public static bool operator !=(AppProfile x, AppProfile y) => !(x == y);
        public bool Equals(AppProfile other) => this == other;
        public override bool Equals(object obj) => obj is AppProfile that && this == that;
        public override int GetHashCode() => ThisPtr.GetHashCode();

        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;

        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            // CompareExchange ensures only one dictionary is ever published, even when several
            // threads race to create it.
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference>(), null);
            return _queryInterfaceCache;
        }

        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();

        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            // Uses the same lazy one-time publish pattern as the query-interface cache.
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object>(), null);
            return _additionalTypeData;
        }

        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();

        // Properties
        public string AppName
        {
            get => ABI.CoreInterface.IAppProfileMethods.get_AppName(_objRef_global__CoreInterface_IAppProfile);
            set => ABI.CoreInterface.IAppProfileMethods.set_AppName(_objRef_global__CoreInterface_IAppProfile, value);
        }
        /// <summary>
        /// Every get and set of the collection-valued properties crosses to the native side; set
        /// replaces the native collection.
        /// </summary>
        public IList<string> AssociatedBinaries
        {
            get => ABI.CoreInterface.IAppProfileMethods.get_AssociatedBinaries(_objRef_global__CoreInterface_IAppProfile);
            set => ABI.CoreInterface.IAppProfileMethods.set_AssociatedBinaries(_objRef_global__CoreInterface_IAppProfile, value);
        }
        public IDictionary<string, string> AssociatedBinaryKeys
        {
            get => ABI.CoreInterface.IAppProfileMethods.get_AssociatedBinaryKeys(_objRef_global__CoreInterface_IAppProfile);
            set => ABI.CoreInterface.IAppProfileMethods.set_AssociatedBinaryKeys(_objRef_global__CoreInterface_IAppProfile, value);
        }
        public IDictionary<string, string> AssociatedBinaryProfileFiles
        {
            get => ABI.CoreInterface.IAppProfileMethods.get_AssociatedBinaryProfileFiles(_objRef_global__CoreInterface_IAppProfile);
            set => ABI.CoreInterface.IAppProfileMethods.set_AssociatedBinaryProfileFiles(_objRef_global__CoreInterface_IAppProfile, value);
        }
        public string ExeName
        {
            get => ABI.CoreInterface.IAppProfileMethods.get_ExeName(_objRef_global__CoreInterface_IAppProfile);
            set => ABI.CoreInterface.IAppProfileMethods.set_ExeName(_objRef_global__CoreInterface_IAppProfile, value);
        }
        public string ExePath
        {
            get => ABI.CoreInterface.IAppProfileMethods.get_ExePath(_objRef_global__CoreInterface_IAppProfile);
            set => ABI.CoreInterface.IAppProfileMethods.set_ExePath(_objRef_global__CoreInterface_IAppProfile, value);
        }
        public string InstallDate
        {
            get => ABI.CoreInterface.IAppProfileMethods.get_InstallDate(_objRef_global__CoreInterface_IAppProfile);
            set => ABI.CoreInterface.IAppProfileMethods.set_InstallDate(_objRef_global__CoreInterface_IAppProfile, value);
        }
        public IDictionary<string, string> Profile
        {
            get => ABI.CoreInterface.IAppProfileMethods.get_Profile(_objRef_global__CoreInterface_IAppProfile);
            set => ABI.CoreInterface.IAppProfileMethods.set_Profile(_objRef_global__CoreInterface_IAppProfile, value);
        }
        public string ProfileFile
        {
            get => ABI.CoreInterface.IAppProfileMethods.get_ProfileFile(_objRef_global__CoreInterface_IAppProfile);
            set => ABI.CoreInterface.IAppProfileMethods.set_ProfileFile(_objRef_global__CoreInterface_IAppProfile, value);
        }

        /// <summary>
        /// No interface is overridden, so every IID other than IInspectable is forwarded to the
        /// native object.
        /// </summary>
        private bool IsOverridableInterface(Guid iid) => false;

        global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref Guid iid, out IntPtr ppv)
        {
            ppv = IntPtr.Zero;
            // IInspectable is left to the runtime so the managed wrapper's own implementation
            // answers it.
            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }
            // A negative HRESULT from TryAs means the native object lacks the interface, and the
            // query falls through as unhandled.
            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
namespace CoreInterface
{
    [global::WinRT.WindowsRuntimeHelperType(typeof(ABI.CoreInterface.IAppProfile))]
    [Guid("7EC126A9-D4FC-551F-A085-1140A475D1B6")]
    [global::WinRT.WindowsRuntimeType("CoreInterface")]
    internal interface IAppProfile
    {
        string AppName { get; set; }
        IList<string> AssociatedBinaries { get; set; }
        IDictionary<string, string> AssociatedBinaryKeys { get; set; }
        IDictionary<string, string> AssociatedBinaryProfileFiles { get; set; }
        string ExeName { get; set; }
        string ExePath { get; set; }
        string InstallDate { get; set; }
        IDictionary<string, string> Profile { get; set; }
        string ProfileFile { get; set; }
    }
}
