/*
 * Wraps four Windows Runtime classes (CoreAPI, AppProfile, Logger and PropertyDetails) as .NET
 * objects. Each wrapper holds one native interface reference and forwards every member to static
 * helpers in ABI.CoreInterface. A public constructor activates a new native instance through an
 * activation factory cached in a static field, while the internal constructor and FromAbi wrap a
 * native object that already exists. CoreAPI is the entry point: its calls take AppProfile
 * instances and return collections that hold PropertyDetails, and it raises UIEvent notifications
 * through RaiseUIEvent. No wrapper stores data of its own, so identity, hashing and interface
 * queries all go back to the wrapped native pointer.
 */
using System;
using ABI.CoreInterface;
using CoreInterface;
using System.Runtime.CompilerServices;
using WinRT;
namespace CoreInterface
{
    [global::WinRT.WindowsRuntimeType("CoreInterface")]
    [global::WinRT.ProjectedRuntimeClass(typeof(global::CoreInterface.ICoreAPI))]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.CoreInterface.CoreAPI))]
    [global::ABI.CoreInterface.CoreAPIRcwFactory]
    public sealed partial class CoreAPI : global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider
    {
        /// <summary>
        /// Activation factory for CoreInterface.CoreAPI, shared by every instance; read it only
        /// through _objRef_global__CoreInterface_CoreAPI, which replaces it when it does not belong
        /// to the calling context.
        /// </summary>
        private static global::WinRT.IObjectReference ___objRef_global__CoreInterface_CoreAPI;
        /// <summary>
        /// Set once in a constructor, already cast to the ICoreAPI IID; every forwarded call,
        /// ThisPtr, equality, hashing and GetInterface read it.
        /// </summary>
        private readonly global::WinRT.IObjectReference _inner;
        /// <summary>
        /// Stays null until IWinRTObject.QueryInterfaceCache is first read, then
        /// MakeQueryInterfaceCache installs one dictionary that is kept for the object's lifetime.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
        /// <summary>
        /// Lazily created like _queryInterfaceCache, but by MakeAdditionalTypeData when
        /// IWinRTObject.AdditionalTypeData is first read.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;

        /// <summary>
        /// Raw native pointer used for registration, ==, != and GetHashCode. Because it reads
        /// _inner, anything that uses it must run after the constructor has assigned _inner.
        /// </summary>
        private IntPtr ThisPtr => _inner is not null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        /// <summary>
        /// Alias for _inner; no further cast is needed because both constructors already requested
        /// the ICoreAPI IID.
        /// </summary>
        private global::WinRT.IObjectReference _objRef_global__CoreInterface_ICoreAPI
        {
            get => _inner;
        }

        private static global::WinRT.IObjectReference _objRef_global__CoreInterface_CoreAPI
        {
            get
            {
                // Copies the static field into a local, so the context check and the return see
                // the same reference even if another thread replaces the field meanwhile.
                var factory = ___objRef_global__CoreInterface_CoreAPI;
                // A cached factory is reused only when IsInCurrentContext is true; a null or
                // foreign-context factory falls through and is fetched again.
                if (factory is not null && factory.IsInCurrentContext)
                {
                    return factory;
                }
                // Looks the factory up by runtime class name and stores it for later calls.
                // Concurrent callers may each fetch one, and the last store is the one that stays.
                return ___objRef_global__CoreInterface_CoreAPI = global::WinRT.ActivationFactory.Get("CoreInterface.CoreAPI");
            }
        }

        public CoreAPI()
        {
            // Creates a new native instance from the factory and asks for the ICoreAPI interface,
            // so _inner points at the interface every method below calls through.
            _inner = global::ABI.WinRT.Interop.IActivationFactoryMethods.ActivateInstanceUnsafe(_objRef_global__CoreInterface_CoreAPI, global::ABI.CoreInterface.ICoreAPIMethods.IID);
            // Must follow the assignment above, because ThisPtr reads _inner; it ties this managed
            // wrapper to that native pointer.
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface(this, ThisPtr);
            // Runs last, after the wrapper is registered for its pointer.
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }

        /// <summary>
        /// A zero pointer maps straight to null without touching the marshaler; any other pointer
        /// is handed to MarshalInspectable&lt;CoreAPI&gt;.
        /// </summary>
        public static CoreAPI FromAbi(IntPtr thisPtr) => thisPtr == IntPtr.Zero ? null : global::WinRT.MarshalInspectable<CoreAPI>.FromAbi(thisPtr);

        /// <summary>
        /// Wraps a reference that already exists by casting it to the ICoreAPI IID. Unlike the
        /// public constructor, it neither activates a new instance nor registers the wrapper.
        /// </summary>
        internal CoreAPI(global::WinRT.IObjectReference objRef) => _inner = objRef.As(global::ABI.CoreInterface.ICoreAPIMethods.IID);

        /// <summary>
        /// Compares native pointers, not managed references, with null counted as IntPtr.Zero. For
        /// example, two nulls give Zero == Zero, which is true, and two distinct wrappers over the
        /// same interface pointer are also equal.
        /// </summary>
        public static bool operator ==(CoreAPI x, CoreAPI y) => (x is null ? IntPtr.Zero : x.ThisPtr) == (y is null ? IntPtr.Zero : y.ThisPtr);
        public static bool operator !=(CoreAPI x, CoreAPI y) => !(x == y);

        /// <summary>
        /// Delegates to the operator, so a null other is compared as IntPtr.Zero.
        /// </summary>
        public bool Equals(CoreAPI other) => this == other;
        /// <summary>
        /// A null obj or one of another type fails the pattern and returns false before the
        /// operator runs.
        /// </summary>
        public override bool Equals(object obj) => obj is CoreAPI that && this == that;
        
        /// <summary>
        /// Hashes the same pointer that == compares, so wrappers that are equal also produce equal
        /// hashes.
        /// </summary>
        public override int GetHashCode() => ThisPtr.GetHashCode();
        /// <summary>
        /// Always <see langword="true"/> for generated types.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        /// <summary>
        /// Exposes the same reference the methods use, so TryAs in GetInterface queries the very
        /// object this wrapper calls.
        /// </summary>
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            // Stores the new dictionary only if the field is still null. Threads racing on first
            // access all keep the winner, and the losers' dictionaries are dropped.
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            // Returns the field rather than the dictionary created here, so every racing caller
            // gets the instance that was installed.
            return _queryInterfaceCache;
        }
        /// <summary>
        /// Once the field is set, it is returned directly and no further interlocked call is made.
        /// </summary>
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            // Uses the same install-if-null pattern as MakeQueryInterfaceCache, applied to the
            // type-data dictionary.
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
        /// <summary>
        /// Passes both path strings unchanged to the native Initialize; the wrapper keeps no copy
        /// of them.
        /// </summary>
        public void Initialize(string appDataPath, string binPath)
        {
            global::ABI.CoreInterface.ICoreAPIMethods.Initialize(_objRef_global__CoreInterface_ICoreAPI, appDataPath, binPath);
        }

        /// <summary>
        /// The wrapper keeps no flag of its own, so every call asks the native object afresh.
        /// </summary>
        public bool IsInitialized()
        {
            return global::ABI.CoreInterface.ICoreAPIMethods.IsInitialized(_objRef_global__CoreInterface_ICoreAPI);
        }

        /// <summary>
        /// Changes nothing in the wrapper: _inner is still held afterwards, and later calls still
        /// go to the same native object.
        /// </summary>
        public void ShutdownCoreService()
        {
            global::ABI.CoreInterface.ICoreAPIMethods.ShutdownCoreService(_objRef_global__CoreInterface_ICoreAPI);
        }

        /// <summary>
        /// Returns a map from each string key to a list of strings, exactly as the helper marshals
        /// it back.
        /// </summary>
        public global::System.Collections.Generic.IDictionary<string, global::System.Collections.Generic.IList<string>> GetStandardProfile()
        {
            return global::ABI.CoreInterface.ICoreAPIMethods.GetStandardProfile(_objRef_global__CoreInterface_ICoreAPI);
        }

        /// <summary>
        /// Returns a string-to-string map built by the helper from the native result.
        /// </summary>
        public global::System.Collections.Generic.IDictionary<string, string> GetSettingsUsageTips()
        {
            return global::ABI.CoreInterface.ICoreAPIMethods.GetSettingsUsageTips(_objRef_global__CoreInterface_ICoreAPI);
        }

        /// <summary>
        /// Takes no input and returns nothing; it is not coupled to GetSystemInfo in this wrapper.
        /// </summary>
        public void UpdateSystemInfo()
        {
            global::ABI.CoreInterface.ICoreAPIMethods.UpdateSystemInfo(_objRef_global__CoreInterface_ICoreAPI);
        }

        /// <summary>
        /// Nothing here calls UpdateSystemInfo first. The result maps each key to a list of maps
        /// whose values are PropertyDetails wrappers, and reading their properties makes further
        /// native calls.
        /// </summary>
        public global::System.Collections.Generic.IDictionary<string, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>> GetSystemInfo()
        {
            return global::ABI.CoreInterface.ICoreAPIMethods.GetSystemInfo(_objRef_global__CoreInterface_ICoreAPI);
        }

        /// <summary>
        /// Returns whatever string map the native GetDriverInfo produces at the time of the call.
        /// </summary>
        public global::System.Collections.Generic.IDictionary<string, string> GetDriverInfo()
        {
            return global::ABI.CoreInterface.ICoreAPIMethods.GetDriverInfo(_objRef_global__CoreInterface_ICoreAPI);
        }

        /// <summary>
        /// Passes the AppProfile wrapper and the doCreate flag unchanged; the bool result comes
        /// straight from the native call.
        /// </summary>
        public bool CreateAppProfile(global::CoreInterface.AppProfile profile, bool doCreate)
        {
            return global::ABI.CoreInterface.ICoreAPIMethods.CreateAppProfile(_objRef_global__CoreInterface_ICoreAPI, profile, doCreate);
        }

        /// <summary>
        /// The application name is the only key passed along; success or failure is reported only
        /// through the returned bool.
        /// </summary>
        public bool DeleteAppProfile(string appName)
        {
            return global::ABI.CoreInterface.ICoreAPIMethods.DeleteAppProfile(_objRef_global__CoreInterface_ICoreAPI, appName);
        }

        /// <summary>
        /// Looks the profile file up by application name on the native side and returns the string
        /// unchanged.
        /// </summary>
        public string GetAppProfileFile(string appName)
        {
            return global::ABI.CoreInterface.ICoreAPIMethods.GetAppProfileFile(_objRef_global__CoreInterface_ICoreAPI, appName);
        }

        /// <summary>
        /// Like GetAppProfileFile, this is keyed by application name, but it returns a string map.
        /// </summary>
        public global::System.Collections.Generic.IDictionary<string, string> GetAppAssocBinaryKeys(string appName)
        {
            return global::ABI.CoreInterface.ICoreAPIMethods.GetAppAssocBinaryKeys(_objRef_global__CoreInterface_ICoreAPI, appName);
        }

        /// <summary>
        /// Keyed by application name in the same way as GetAppAssocBinaryKeys.
        /// </summary>
        public global::System.Collections.Generic.IDictionary<string, string> GetAppAssocBinaryProfileFiles(string appName)
        {
            return global::ABI.CoreInterface.ICoreAPIMethods.GetAppAssocBinaryProfileFiles(_objRef_global__CoreInterface_ICoreAPI, appName);
        }

        /// <summary>
        /// Takes no input; it is not linked to GetDisplayInfo in this wrapper.
        /// </summary>
        public void UpdateDisplayInfo()
        {
            global::ABI.CoreInterface.ICoreAPIMethods.UpdateDisplayInfo(_objRef_global__CoreInterface_ICoreAPI);
        }

        /// <summary>
        /// Returns the display string map the native object holds when the call is made.
        /// </summary>
        public global::System.Collections.Generic.IDictionary<string, string> GetDisplayInfo()
        {
            return global::ABI.CoreInterface.ICoreAPIMethods.GetDisplayInfo(_objRef_global__CoreInterface_ICoreAPI);
        }

        /// <summary>
        /// Forwards the feature name and level unchanged; because level is a uint, negative values
        /// cannot be passed.
        /// </summary>
        public void SetDisplayConfiguration(string featureName, uint level)
        {
            global::ABI.CoreInterface.ICoreAPIMethods.SetDisplayConfiguration(_objRef_global__CoreInterface_ICoreAPI, featureName, level);
        }

        /// <summary>
        /// Custom accessors: the wrapper keeps no delegate list of its own, and both add and remove
        /// go through Get_RaiseUIEvent2.
        /// </summary>
        public event global::System.EventHandler<global::CoreInterface.UIEvent> RaiseUIEvent
        {
            // Obtains the event source from the helper, passing the interface reference and this
            // wrapper, then subscribes the handler.
            add => global::ABI.CoreInterface.ICoreAPIMethods.Get_RaiseUIEvent2(_objRef_global__CoreInterface_ICoreAPI, this).Subscribe(value);
            // Goes through the same helper call as add, then unsubscribes the given handler.
            remove => global::ABI.CoreInterface.ICoreAPIMethods.Get_RaiseUIEvent2(_objRef_global__CoreInterface_ICoreAPI, this).Unsubscribe(value);
        }

        /// <summary>
        /// Returns whether the specified interface is implementable by the current type.
        /// </summary>
        private bool IsOverridableInterface(Guid iid) => false;

        /// <inheritdoc/>
        unsafe global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.
#nullable disable
        GetInterface(ref Guid iid, out IntPtr ppv)
#nullable enable
        {
            // IsOverridableInterface is always false, so only the IInspectable check decides this
            // branch; IInspectable is left to the runtime.
            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                // An out parameter must be assigned on every path, so the pointer is cleared
                // before returning NotHandled.
                ppv = default;
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            // Asks the wrapped native object for the requested IID; the HRESULT it returns decides
            // the result below.
            int hr = ((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv);

            // Non-negative HRESULTs mean success. For example, 0 gives Handled with ppv set, while
            // any negative code falls through.
            if (hr >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            
            // Failure leaves the query to the runtime's default handling.
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
namespace CoreInterface
{
    [global::WinRT.WindowsRuntimeType("CoreInterface")]
    [global::WinRT.ProjectedRuntimeClass(typeof(global::CoreInterface.IAppProfile))]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.CoreInterface.AppProfile))]
    [global::ABI.CoreInterface.AppProfileRcwFactory]
    public sealed partial class AppProfile : global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider
    {
        /// <summary>
        /// Activation factory for CoreInterface.AppProfile; one field per class, so AppProfile and
        /// CoreAPI never share a cached factory.
        /// </summary>
        private static global::WinRT.IObjectReference ___objRef_global__CoreInterface_AppProfile;
        /// <summary>
        /// Holds the IAppProfile interface reference; every property get and set below calls
        /// through it.
        /// </summary>
        private readonly global::WinRT.IObjectReference _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;

        /// <summary>
        /// Yields the pointer from _inner; AppProfile equality and hashing are built on this value.
        /// </summary>
        private IntPtr ThisPtr => _inner is not null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        private global::WinRT.IObjectReference _objRef_global__CoreInterface_IAppProfile
        {
            get => _inner;
        }

        /// <summary>
        /// Same context-checked caching as CoreAPI, but keyed to the AppProfile class name.
        /// </summary>
        private static global::WinRT.IObjectReference _objRef_global__CoreInterface_AppProfile
        {
            get
            {
                var factory = ___objRef_global__CoreInterface_AppProfile;
                if (factory is not null && factory.IsInCurrentContext)
                {
                    return factory;
                }
                // Refetches by the CoreInterface.AppProfile name and overwrites the static cache.
                return ___objRef_global__CoreInterface_AppProfile = global::WinRT.ActivationFactory.Get("CoreInterface.AppProfile");
            }
        }

        public AppProfile()
        {
            // Activates a new native AppProfile as IAppProfile; each property starts with whatever
            // values the native object gives it.
            _inner = global::ABI.WinRT.Interop.IActivationFactoryMethods.ActivateInstanceUnsafe(_objRef_global__CoreInterface_AppProfile, global::ABI.CoreInterface.IAppProfileMethods.IID);
            // Registration needs ThisPtr, which reads _inner, so it must come after the activation
            // line.
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface(this, ThisPtr);
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }

        /// <summary>
        /// Zero maps to null, so a missing native profile becomes a null AppProfile instead of a
        /// wrapper.
        /// </summary>
        public static AppProfile FromAbi(IntPtr thisPtr) => thisPtr == IntPtr.Zero ? null : global::WinRT.MarshalInspectable<AppProfile>.FromAbi(thisPtr);

        /// <summary>
        /// Used for native objects that already exist, such as ones the runtime wraps; it only
        /// casts to the IAppProfile IID.
        /// </summary>
        internal AppProfile(global::WinRT.IObjectReference objRef) => _inner = objRef.As(global::ABI.CoreInterface.IAppProfileMethods.IID);

        /// <summary>
        /// Equality is by native pointer, so an AppProfile read back from native code equals the
        /// one passed in only if both wrap the same interface pointer.
        /// </summary>
        public static bool operator ==(AppProfile x, AppProfile y) => (x is null ? IntPtr.Zero : x.ThisPtr) == (y is null ? IntPtr.Zero : y.ThisPtr);
        public static bool operator !=(AppProfile x, AppProfile y) => !(x == y);

        public bool Equals(AppProfile other) => this == other;
        /// <summary>
        /// Non-AppProfile arguments, null included, return false.
        /// </summary>
        public override bool Equals(object obj) => obj is AppProfile that && this == that;
        
        /// <summary>
        /// Uses the same pointer as ==, which keeps equal profiles in the same hash bucket.
        /// </summary>
        public override int GetHashCode() => ThisPtr.GetHashCode();
        /// <summary>
        /// Always <see langword="true"/> for generated types.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        /// <summary>
        /// GetInterface's TryAs runs against this reference.
        /// </summary>
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            // The first caller to install a dictionary wins; every other caller reuses it.
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }
        /// <summary>
        /// After the first read, the stored dictionary is returned without synchronization.
        /// </summary>
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        /// <summary>
        /// Type-data dictionary, created on first read in the same way.
        /// </summary>
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
        /// <summary>
        /// No backing field: every get and set is a native call, so two reads make two calls.
        /// </summary>
        public string AppName
        {
            get
            {
                return global::ABI.CoreInterface.IAppProfileMethods.get_AppName(_objRef_global__CoreInterface_IAppProfile);
            }
            set{
                // Sends the new name straight to the native object; nothing is kept in the
                // wrapper.
                global::ABI.CoreInterface.IAppProfileMethods.set_AppName(_objRef_global__CoreInterface_IAppProfile, value);
            }
        }

        /// <summary>
        /// The list is whatever the helper marshals; assigning sends the given list to the native
        /// setter.
        /// </summary>
        public global::System.Collections.Generic.IList<string> AssociatedBinaries
        {
            get
            {
                return global::ABI.CoreInterface.IAppProfileMethods.get_AssociatedBinaries(_objRef_global__CoreInterface_IAppProfile);
            }
            set{
                // Forwards the list value unchanged to the native setter.
                global::ABI.CoreInterface.IAppProfileMethods.set_AssociatedBinaries(_objRef_global__CoreInterface_IAppProfile, value);
            }
        }

        /// <summary>
        /// Like AssociatedBinaries, but holds a string map.
        /// </summary>
        public global::System.Collections.Generic.IDictionary<string, string> AssociatedBinaryKeys
        {
            get
            {
                return global::ABI.CoreInterface.IAppProfileMethods.get_AssociatedBinaryKeys(_objRef_global__CoreInterface_IAppProfile);
            }
            set{
                global::ABI.CoreInterface.IAppProfileMethods.set_AssociatedBinaryKeys(_objRef_global__CoreInterface_IAppProfile, value);
            }
        }

        /// <summary>
        /// A second string map, read and written through the native object in the same way.
        /// </summary>
        public global::System.Collections.Generic.IDictionary<string, string> AssociatedBinaryProfileFiles
        {
            get
            {
                return global::ABI.CoreInterface.IAppProfileMethods.get_AssociatedBinaryProfileFiles(_objRef_global__CoreInterface_IAppProfile);
            }
            set{
                global::ABI.CoreInterface.IAppProfileMethods.set_AssociatedBinaryProfileFiles(_objRef_global__CoreInterface_IAppProfile, value);
            }
        }

        /// <summary>
        /// A plain string property backed by native get and set calls.
        /// </summary>
        public string ExeName
        {
            get
            {
                return global::ABI.CoreInterface.IAppProfileMethods.get_ExeName(_objRef_global__CoreInterface_IAppProfile);
            }
            set{
                global::ABI.CoreInterface.IAppProfileMethods.set_ExeName(_objRef_global__CoreInterface_IAppProfile, value);
            }
        }

        /// <summary>
        /// Every read reaches the native object; this wrapper does no caching.
        /// </summary>
        public string ExePath
        {
            get
            {
                return global::ABI.CoreInterface.IAppProfileMethods.get_ExePath(_objRef_global__CoreInterface_IAppProfile);
            }
            set{
                global::ABI.CoreInterface.IAppProfileMethods.set_ExePath(_objRef_global__CoreInterface_IAppProfile, value);
            }
        }

        /// <summary>
        /// Held as a string, not a date type, and passed both ways without parsing.
        /// </summary>
        public string InstallDate
        {
            get
            {
                return global::ABI.CoreInterface.IAppProfileMethods.get_InstallDate(_objRef_global__CoreInterface_IAppProfile);
            }
            set{
                global::ABI.CoreInterface.IAppProfileMethods.set_InstallDate(_objRef_global__CoreInterface_IAppProfile, value);
            }
        }

        /// <summary>
        /// A string map, read and written on the native side.
        /// </summary>
        public global::System.Collections.Generic.IDictionary<string, string> Profile
        {
            get
            {
                return global::ABI.CoreInterface.IAppProfileMethods.get_Profile(_objRef_global__CoreInterface_IAppProfile);
            }
            set{
                global::ABI.CoreInterface.IAppProfileMethods.set_Profile(_objRef_global__CoreInterface_IAppProfile, value);
            }
        }

        /// <summary>
        /// Forwarded in both directions with no local state.
        /// </summary>
        public string ProfileFile
        {
            get
            {
                return global::ABI.CoreInterface.IAppProfileMethods.get_ProfileFile(_objRef_global__CoreInterface_IAppProfile);
            }
            set{
                global::ABI.CoreInterface.IAppProfileMethods.set_ProfileFile(_objRef_global__CoreInterface_IAppProfile, value);
            }
        }

        /// <summary>
        /// Returns whether the specified interface is implementable by the current type.
        /// </summary>
        private bool IsOverridableInterface(Guid iid) => false;

        /// <inheritdoc/>
        unsafe global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.
#nullable disable
        GetInterface(ref Guid iid, out IntPtr ppv)
#nullable enable
        {
            // Only IInspectable is refused here, because IsOverridableInterface returns false for
            // every IID.
            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                ppv = default;
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            // TryAs fills ppv when it succeeds; the sign of hr then picks the result.
            int hr = ((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv);

            // A zero or positive hr counts as success and is reported as Handled.
            if (hr >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
namespace CoreInterface
{
    [global::WinRT.WindowsRuntimeType("CoreInterface")]
    [global::WinRT.ProjectedRuntimeClass(typeof(global::CoreInterface.ILogger))]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.CoreInterface.Logger))]
    [global::ABI.CoreInterface.LoggerRcwFactory]
    public sealed partial class Logger : global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider
    {
        /// <summary>
        /// Activation factory for CoreInterface.Logger, cached and refreshed per context by the
        /// property below.
        /// </summary>
        private static global::WinRT.IObjectReference ___objRef_global__CoreInterface_Logger;
        /// <summary>
        /// IInterface reference cast to ILogger; all four log methods call through it.
        /// </summary>
        private readonly global::WinRT.IObjectReference _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;

        /// <summary>
        /// Logger wrappers compare and hash by this pointer.
        /// </summary>
        private IntPtr ThisPtr => _inner is not null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        private global::WinRT.IObjectReference _objRef_global__CoreInterface_ILogger
        {
            get => _inner;
        }

        /// <summary>
        /// Returns the cached factory when it belongs to the current context; otherwise it fetches
        /// a new one.
        /// </summary>
        private static global::WinRT.IObjectReference _objRef_global__CoreInterface_Logger
        {
            get
            {
                var factory = ___objRef_global__CoreInterface_Logger;
                if (factory is not null && factory.IsInCurrentContext)
                {
                    return factory;
                }
                // Fetches the factory by class name and replaces the static cache.
                return ___objRef_global__CoreInterface_Logger = global::WinRT.ActivationFactory.Get("CoreInterface.Logger");
            }
        }

        public Logger()
        {
            // Each new Logger() activates a separate native logger instance.
            _inner = global::ABI.WinRT.Interop.IActivationFactoryMethods.ActivateInstanceUnsafe(_objRef_global__CoreInterface_Logger, global::ABI.CoreInterface.ILoggerMethods.IID);
            // Must run after _inner is assigned, because ThisPtr is read here.
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface(this, ThisPtr);
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }

        /// <summary>
        /// A zero pointer gives null; any other pointer is marshaled into a Logger.
        /// </summary>
        public static Logger FromAbi(IntPtr thisPtr) => thisPtr == IntPtr.Zero ? null : global::WinRT.MarshalInspectable<Logger>.FromAbi(thisPtr);

        /// <summary>
        /// Wraps an existing reference, cast to the ILogger IID, without registering it.
        /// </summary>
        internal Logger(global::WinRT.IObjectReference objRef) => _inner = objRef.As(global::ABI.CoreInterface.ILoggerMethods.IID);

        /// <summary>
        /// Two Logger wrappers over the same native pointer are equal; two nulls are also equal,
        /// because both sides become IntPtr.Zero.
        /// </summary>
        public static bool operator ==(Logger x, Logger y) => (x is null ? IntPtr.Zero : x.ThisPtr) == (y is null ? IntPtr.Zero : y.ThisPtr);
        public static bool operator !=(Logger x, Logger y) => !(x == y);

        public bool Equals(Logger other) => this == other;
        public override bool Equals(object obj) => obj is Logger that && this == that;
        
        public override int GetHashCode() => ThisPtr.GetHashCode();
        /// <summary>
        /// Always <see langword="true"/> for generated types.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        /// <summary>
        /// The reference that GetInterface queries.
        /// </summary>
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            // Only the first install succeeds; later calls see a non-null field and leave it
            // alone.
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            // Uses the same single-install rule for type data.
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
        /// <summary>
        /// The four log methods differ only in which native entry they call; tag and logStatement
        /// pass through unchanged.
        /// </summary>
        public void LogD(string tag, string logStatement)
        {
            global::ABI.CoreInterface.ILoggerMethods.LogD(_objRef_global__CoreInterface_ILogger, tag, logStatement);
        }

        /// <summary>
        /// Forwards to the native LogI with the same two strings.
        /// </summary>
        public void LogI(string tag, string logStatement)
        {
            global::ABI.CoreInterface.ILoggerMethods.LogI(_objRef_global__CoreInterface_ILogger, tag, logStatement);
        }

        /// <summary>
        /// Forwards to the native LogW with the same two strings.
        /// </summary>
        public void LogW(string tag, string logStatement)
        {
            global::ABI.CoreInterface.ILoggerMethods.LogW(_objRef_global__CoreInterface_ILogger, tag, logStatement);
        }

        /// <summary>
        /// Forwards to the native LogE with the same two strings.
        /// </summary>
        public void LogE(string tag, string logStatement)
        {
            global::ABI.CoreInterface.ILoggerMethods.LogE(_objRef_global__CoreInterface_ILogger, tag, logStatement);
        }

        /// <summary>
        /// Returns whether the specified interface is implementable by the current type.
        /// </summary>
        private bool IsOverridableInterface(Guid iid) => false;

        /// <inheritdoc/>
        unsafe global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.
#nullable disable
        GetInterface(ref Guid iid, out IntPtr ppv)
#nullable enable
        {
            // Queries for IInspectable are not handled here and go to the runtime.
            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                ppv = default;
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            // Every other IID is asked of the native logger object.
            int hr = ((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv);

            // Success codes are zero or above.
            if (hr >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
namespace CoreInterface
{
    [global::WinRT.WindowsRuntimeType("CoreInterface")]
    [global::WinRT.ProjectedRuntimeClass(typeof(global::CoreInterface.IPropertyDetails))]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.CoreInterface.PropertyDetails))]
    [global::ABI.CoreInterface.PropertyDetailsRcwFactory]
    public sealed partial class PropertyDetails : global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider
    {
        /// <summary>
        /// Activation factory for CoreInterface.PropertyDetails, used only by the public
        /// constructor.
        /// </summary>
        private static global::WinRT.IObjectReference ___objRef_global__CoreInterface_PropertyDetails;
        /// <summary>
        /// The IPropertyDetails reference behind all four properties.
        /// </summary>
        private readonly global::WinRT.IObjectReference _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;

        /// <summary>
        /// PropertyDetails equality and hashing both use this pointer.
        /// </summary>
        private IntPtr ThisPtr => _inner is not null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        private global::WinRT.IObjectReference _objRef_global__CoreInterface_IPropertyDetails
        {
            get => _inner;
        }

        private static global::WinRT.IObjectReference _objRef_global__CoreInterface_PropertyDetails
        {
            get
            {
                // Takes a local copy so the check and the return use the same factory.
                var factory = ___objRef_global__CoreInterface_PropertyDetails;
                if (factory is not null && factory.IsInCurrentContext)
                {
                    return factory;
                }
                // Fetches and caches the factory by class name when the cached one is null or in
                // another context.
                return ___objRef_global__CoreInterface_PropertyDetails = global::WinRT.ActivationFactory.Get("CoreInterface.PropertyDetails");
            }
        }

        public PropertyDetails()
        {
            // Activates a new native PropertyDetails; objects returned inside GetSystemInfo arrive
            // through FromAbi or the internal constructor instead.
            _inner = global::ABI.WinRT.Interop.IActivationFactoryMethods.ActivateInstanceUnsafe(_objRef_global__CoreInterface_PropertyDetails, global::ABI.CoreInterface.IPropertyDetailsMethods.IID);
            // Registration after activation, because ThisPtr depends on _inner.
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface(this, ThisPtr);
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }

        /// <summary>
        /// Zero gives null; any other pointer is marshaled into a PropertyDetails.
        /// </summary>
        public static PropertyDetails FromAbi(IntPtr thisPtr) => thisPtr == IntPtr.Zero ? null : global::WinRT.MarshalInspectable<PropertyDetails>.FromAbi(thisPtr);

        /// <summary>
        /// Casts an existing reference to the IPropertyDetails IID; this constructor does not
        /// activate a new instance.
        /// </summary>
        internal PropertyDetails(global::WinRT.IObjectReference objRef) => _inner = objRef.As(global::ABI.CoreInterface.IPropertyDetailsMethods.IID);

        /// <summary>
        /// Compares by native pointer; null on either side is treated as IntPtr.Zero.
        /// </summary>
        public static bool operator ==(PropertyDetails x, PropertyDetails y) => (x is null ? IntPtr.Zero : x.ThisPtr) == (y is null ? IntPtr.Zero : y.ThisPtr);
        public static bool operator !=(PropertyDetails x, PropertyDetails y) => !(x == y);

        public bool Equals(PropertyDetails other) => this == other;
        /// <summary>
        /// Returns false for null or for objects of any other type.
        /// </summary>
        public override bool Equals(object obj) => obj is PropertyDetails that && this == that;
        
        /// <summary>
        /// Consistent with ==, because both use ThisPtr.
        /// </summary>
        public override int GetHashCode() => ThisPtr.GetHashCode();
        /// <summary>
        /// Always <see langword="true"/> for generated types.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        /// <summary>
        /// The object that TryAs queries in GetInterface.
        /// </summary>
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            // Installs the cache once, even under concurrent first access.
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            // Installs the type-data dictionary once in the same way.
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
        /// <summary>
        /// A native bool property with no local copy; every get and set crosses to the native
        /// object.
        /// </summary>
        public bool IsVizPriority
        {
            get
            {
                return global::ABI.CoreInterface.IPropertyDetailsMethods.get_IsVizPriority(_objRef_global__CoreInterface_IPropertyDetails);
            }
            set{
                global::ABI.CoreInterface.IPropertyDetailsMethods.set_IsVizPriority(_objRef_global__CoreInterface_IPropertyDetails, value);
            }
        }

        /// <summary>
        /// A string read from and written to the native object on each access.
        /// </summary>
        public string Metric
        {
            get
            {
                return global::ABI.CoreInterface.IPropertyDetailsMethods.get_Metric(_objRef_global__CoreInterface_IPropertyDetails);
            }
            set{
                global::ABI.CoreInterface.IPropertyDetailsMethods.set_Metric(_objRef_global__CoreInterface_IPropertyDetails, value);
            }
        }

        /// <summary>
        /// A native-backed string with no caching in the wrapper.
        /// </summary>
        public string ToolTip
        {
            get
            {
                return global::ABI.CoreInterface.IPropertyDetailsMethods.get_ToolTip(_objRef_global__CoreInterface_IPropertyDetails);
            }
            set{
                global::ABI.CoreInterface.IPropertyDetailsMethods.set_ToolTip(_objRef_global__CoreInterface_IPropertyDetails, value);
            }
        }

        /// <summary>
        /// Every access calls the native getter or setter; the value is never stored locally.
        /// </summary>
        public string Value
        {
            get
            {
                return global::ABI.CoreInterface.IPropertyDetailsMethods.get_Value(_objRef_global__CoreInterface_IPropertyDetails);
            }
            set{
                global::ABI.CoreInterface.IPropertyDetailsMethods.set_Value(_objRef_global__CoreInterface_IPropertyDetails, value);
            }
        }

        /// <summary>
        /// Returns whether the specified interface is implementable by the current type.
        /// </summary>
        private bool IsOverridableInterface(Guid iid) => false;

        /// <inheritdoc/>
        unsafe global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.
#nullable disable
        GetInterface(ref Guid iid, out IntPtr ppv)
#nullable enable
        {
            // Refuses only IInspectable, since IsOverridableInterface never returns true.
            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                ppv = default;
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            // Passes the query to the wrapped native object and keeps its HRESULT.
            int hr = ((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv);

            if (hr >= 0)
            {
                // A non-negative hr means ppv holds the requested interface.
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            
            // A negative hr leaves handling of the query to the runtime.
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
