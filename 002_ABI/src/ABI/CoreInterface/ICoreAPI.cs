/*
 * Connects the managed CoreInterface types to native WinRT objects. The CoreAPI and AppProfile
 * structs convert single objects and arrays between managed instances and raw interface pointers,
 * and each offers dispose methods for what it creates. The RcwFactory attributes wrap an incoming
 * native object in a managed instance. When a native-backed object is cast to
 * CoreInterface.ICoreAPI, the dynamic-cast interface here forwards each member to ICoreAPIMethods,
 * which calls the native vtable slot by number through VtableCall. The RaiseUIEvent event uses one
 * event source per managed object, kept in a lazily created weak table and built from the native
 * add and remove slots.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using System.Threading;
using WinRT;
using WinRT.Interop;
using global::System;
using global::System.Runtime.InteropServices;
using global::System.Runtime.CompilerServices;
using global::System.Collections.Concurrent;
using global::WinRT;

namespace ABI.CoreInterface
{
    using global::CoreInterface;
    using global::System;

    /// <summary>
    /// Static marshaling helpers for CoreInterface.CoreAPI; the struct has no instance fields and
    /// only groups these methods.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct CoreAPI
    {
        public static global::WinRT.IObjectReference CreateMarshaler(global::CoreInterface.CoreAPI obj)
        {
            // A null object gives a null reference, and GetAbi below turns a null reference into a
            // zero pointer, so null crosses over as a null interface pointer.
            if (obj is null)
            {
                return null;
            }

            // Requests the reference under ICoreAPIMethods.IID, the GUID of
            // CoreInterface.ICoreAPI, so the pointer handed out is for that interface and not only
            // IInspectable.
            return MarshalInspectable<global::CoreInterface.CoreAPI>.CreateMarshaler<IUnknownVftbl>(obj, global::ABI.CoreInterface.ICoreAPIMethods.IID, true);
        }

        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::CoreInterface.CoreAPI obj)
        {
            // Unlike CreateMarshaler there is no null check here; FromManaged tests for null
            // itself before calling this.
            return MarshalInspectable<object>.CreateMarshaler2(obj, global::ABI.CoreInterface.ICoreAPIMethods.IID, true);
        }

        public static IntPtr GetAbi(global::WinRT.IObjectReference value)
        {
            // A null reference maps to a zero pointer, matching the null case of CreateMarshaler.
            return value is null ? default : MarshalInterfaceHelper<object>.GetAbi(value);
        }

        /// <summary>
        /// Wrapping a raw pointer is left to the projected CoreAPI.FromAbi; this struct adds
        /// nothing on that path.
        /// </summary>
        public static global::CoreInterface.CoreAPI FromAbi(IntPtr thisPtr) => global::CoreInterface.CoreAPI.FromAbi(thisPtr);
        /// <summary>
        /// Detach hands the raw pointer to the caller instead of letting the marshaler release it,
        /// so the caller owns that reference and frees it later, for example with DisposeAbi; a
        /// null object becomes a zero pointer.
        /// </summary>
        public static IntPtr FromManaged(global::CoreInterface.CoreAPI obj) => obj is null ? default : CreateMarshaler2(obj).Detach();

        /// <summary>
        /// The array helpers defer to MarshalInterfaceHelper and pass CreateMarshaler2, FromAbi or
        /// FromManaged as the per-element conversion, so each element follows the same null and
        /// ownership rules as a single object.
        /// </summary>
        public static MarshalInterfaceHelper<global::CoreInterface.CoreAPI>.MarshalerArray CreateMarshalerArray(global::CoreInterface.CoreAPI[] array) => MarshalInterfaceHelper<global::CoreInterface.CoreAPI>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, IntPtr data) GetAbiArray(object box) => MarshalInterfaceHelper<global::CoreInterface.CoreAPI>.GetAbiArray(box);
        public static global::CoreInterface.CoreAPI[] FromAbiArray(object box) => MarshalInterfaceHelper<global::CoreInterface.CoreAPI>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::CoreInterface.CoreAPI[] array, object box) => MarshalInterfaceHelper<global::CoreInterface.CoreAPI>.CopyAbiArray(array, box, FromAbi);
        public static (int length, IntPtr data) FromManagedArray(global::CoreInterface.CoreAPI[] array) => MarshalInterfaceHelper<global::CoreInterface.CoreAPI>.FromManagedArray(array, (o) => FromManaged(o));

        /// <summary>
        /// The dispose methods go through MarshalInspectable&lt;object&gt; whatever the element
        /// type, except the marshaler array, which uses the typed helper that created it.
        /// </summary>
        public static unsafe void DisposeMarshaler(global::WinRT.IObjectReference value) { MarshalInspectable<object>.DisposeMarshaler(value); }
        public static unsafe void DisposeMarshalerArray(MarshalInterfaceHelper<global::CoreInterface.CoreAPI>.MarshalerArray array) => MarshalInterfaceHelper<global::CoreInterface.CoreAPI>.DisposeMarshalerArray(array);
        public static unsafe void DisposeAbi(IntPtr abi) { MarshalInspectable<object>.DisposeAbi(abi); }
        public static unsafe void DisposeAbiArray(object box) => MarshalInspectable<object>.DisposeAbiArray(box);
    }

    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class CoreAPIRcwFactoryAttribute : WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Wraps the reference of the existing native object in a new managed CoreAPI; the result
        /// shares the inspectable's object reference.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable)
        {
            return new global::CoreInterface.CoreAPI(inspectable.ObjRef);
        }
    }

    /// <summary>
    /// Same marshaling scheme as CoreAPI above, for CoreInterface.AppProfile, so the null rules and
    /// the ownership of detached pointers are the same.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct AppProfile
    {
        public static global::WinRT.IObjectReference CreateMarshaler(global::CoreInterface.AppProfile obj)
        {
            if (obj is null)
            {
                return null;
            }

            // Here the interface ID is IAppProfileMethods.IID, so the pointer handed out is for
            // the AppProfile interface.
            return MarshalInspectable<global::CoreInterface.AppProfile>.CreateMarshaler<IUnknownVftbl>(obj, global::ABI.CoreInterface.IAppProfileMethods.IID, true);
        }

        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::CoreInterface.AppProfile obj)
        {
            return MarshalInspectable<object>.CreateMarshaler2(obj, global::ABI.CoreInterface.IAppProfileMethods.IID, true);
        }

        public static IntPtr GetAbi(global::WinRT.IObjectReference value)
        {
            return value is null ? default : MarshalInterfaceHelper<object>.GetAbi(value);
        }

        public static global::CoreInterface.AppProfile FromAbi(IntPtr thisPtr) => global::CoreInterface.AppProfile.FromAbi(thisPtr);
        /// <summary>
        /// As with CoreAPI, the detached pointer belongs to the caller, and a null profile becomes
        /// a zero pointer.
        /// </summary>
        public static IntPtr FromManaged(global::CoreInterface.AppProfile obj) => obj is null ? default : CreateMarshaler2(obj).Detach();

        public static MarshalInterfaceHelper<global::CoreInterface.AppProfile>.MarshalerArray CreateMarshalerArray(global::CoreInterface.AppProfile[] array) => MarshalInterfaceHelper<global::CoreInterface.AppProfile>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, IntPtr data) GetAbiArray(object box) => MarshalInterfaceHelper<global::CoreInterface.AppProfile>.GetAbiArray(box);
        public static global::CoreInterface.AppProfile[] FromAbiArray(object box) => MarshalInterfaceHelper<global::CoreInterface.AppProfile>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::CoreInterface.AppProfile[] array, object box) => MarshalInterfaceHelper<global::CoreInterface.AppProfile>.CopyAbiArray(array, box, FromAbi);
        public static (int length, IntPtr data) FromManagedArray(global::CoreInterface.AppProfile[] array) => MarshalInterfaceHelper<global::CoreInterface.AppProfile>.FromManagedArray(array, (o) => FromManaged(o));

        public static unsafe void DisposeMarshaler(global::WinRT.IObjectReference value) { MarshalInspectable<object>.DisposeMarshaler(value); }
        public static unsafe void DisposeMarshalerArray(MarshalInterfaceHelper<global::CoreInterface.AppProfile>.MarshalerArray array) => MarshalInterfaceHelper<global::CoreInterface.AppProfile>.DisposeMarshalerArray(array);
        public static unsafe void DisposeAbi(IntPtr abi) { MarshalInspectable<object>.DisposeAbi(abi); }
        public static unsafe void DisposeAbiArray(object box) => MarshalInspectable<object>.DisposeAbiArray(box);
    }

    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class AppProfileRcwFactoryAttribute : WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Called with an inspectable wrapper for a native AppProfile; the new managed AppProfile
        /// shares that wrapper's object reference.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable)
        {
            return new global::CoreInterface.AppProfile(inspectable.ObjRef);
        }
    }

    /// <summary>
    /// Lets a native-backed object be cast to CoreInterface.ICoreAPI even though its class does not
    /// implement it; the runtime then dispatches to the default implementations in this interface.
    /// </summary>
    [global::System.Runtime.InteropServices.DynamicInterfaceCastableImplementation]
    [Guid("CE5C4C93-2B11-5FF3-9ACD-965EF307CA38")]
    internal interface ICoreAPI : global::CoreInterface.ICoreAPI
    {
        /// <summary>
        /// Fetches the object's reference for ICoreAPI by type handle; if self is not an
        /// IWinRTObject, the cast throws InvalidCastException.
        /// </summary>
        private static global::WinRT.IObjectReference ObjRef(object self) => ((global::WinRT.IWinRTObject)self).GetObjectReferenceForType(typeof(global::CoreInterface.ICoreAPI).TypeHandle);

        /// <summary>
        /// Each member looks up the reference again and forwards it with its arguments to
        /// ICoreAPIMethods; the interface holds no state.
        /// </summary>
        void global::CoreInterface.ICoreAPI.Initialize(string appDataPath, string binPath) => ICoreAPIMethods.Initialize(ObjRef(this), appDataPath, binPath);
        bool global::CoreInterface.ICoreAPI.IsInitialized() => ICoreAPIMethods.IsInitialized(ObjRef(this));
        void global::CoreInterface.ICoreAPI.ShutdownCoreService() => ICoreAPIMethods.ShutdownCoreService(ObjRef(this));
        global::System.Collections.Generic.IDictionary<string, global::System.Collections.Generic.IList<string>> global::CoreInterface.ICoreAPI.GetStandardProfile() => ICoreAPIMethods.GetStandardProfile(ObjRef(this));
        global::System.Collections.Generic.IDictionary<string, string> global::CoreInterface.ICoreAPI.GetSettingsUsageTips() => ICoreAPIMethods.GetSettingsUsageTips(ObjRef(this));
        void global::CoreInterface.ICoreAPI.UpdateSystemInfo() => ICoreAPIMethods.UpdateSystemInfo(ObjRef(this));
        global::System.Collections.Generic.IDictionary<string, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>> global::CoreInterface.ICoreAPI.GetSystemInfo() => ICoreAPIMethods.GetSystemInfo(ObjRef(this));
        global::System.Collections.Generic.IDictionary<string, string> global::CoreInterface.ICoreAPI.GetDriverInfo() => ICoreAPIMethods.GetDriverInfo(ObjRef(this));
        bool global::CoreInterface.ICoreAPI.CreateAppProfile(global::CoreInterface.AppProfile profile, bool doCreate) => ICoreAPIMethods.CreateAppProfile(ObjRef(this), profile, doCreate);
        bool global::CoreInterface.ICoreAPI.DeleteAppProfile(string appName) => ICoreAPIMethods.DeleteAppProfile(ObjRef(this), appName);
        string global::CoreInterface.ICoreAPI.GetAppProfileFile(string appName) => ICoreAPIMethods.GetAppProfileFile(ObjRef(this), appName);
        global::System.Collections.Generic.IDictionary<string, string> global::CoreInterface.ICoreAPI.GetAppAssocBinaryKeys(string appName) => ICoreAPIMethods.GetAppAssocBinaryKeys(ObjRef(this), appName);
        global::System.Collections.Generic.IDictionary<string, string> global::CoreInterface.ICoreAPI.GetAppAssocBinaryProfileFiles(string appName) => ICoreAPIMethods.GetAppAssocBinaryProfileFiles(ObjRef(this), appName);
        void global::CoreInterface.ICoreAPI.UpdateDisplayInfo() => ICoreAPIMethods.UpdateDisplayInfo(ObjRef(this));
        global::System.Collections.Generic.IDictionary<string, string> global::CoreInterface.ICoreAPI.GetDisplayInfo() => ICoreAPIMethods.GetDisplayInfo(ObjRef(this));
        void global::CoreInterface.ICoreAPI.SetDisplayConfiguration(string featureName, uint level) => ICoreAPIMethods.SetDisplayConfiguration(ObjRef(this), featureName, level);

        /// <summary>
        /// The event does not call the native add and remove slots directly; it goes through the
        /// per-object event source from Get_RaiseUIEvent2.
        /// </summary>
        event global::System.EventHandler<global::CoreInterface.UIEvent> global::CoreInterface.ICoreAPI.RaiseUIEvent
        {
            // Passing this as well as the reference keys the event source on the managed object,
            // so add and remove on one object reach the same source.
            add => ICoreAPIMethods.Get_RaiseUIEvent2(ObjRef(this), this).Subscribe(value);
            // Remove reaches the same source instance that add used because the weak table keeps
            // one source per object; a fresh source here would not be the one the handler was
            // added to.
            remove => ICoreAPIMethods.Get_RaiseUIEvent2(ObjRef(this), this).Unsubscribe(value);
        }
    }

    /// <summary>
    /// One call per member of ICoreAPI, by vtable slot: IInspectable takes 0 to 5, then Initialize,
    /// IsInitialized, ShutdownCoreService and the RaiseUIEvent add and remove, then the other
    /// methods in the order CoreAPI declares them.
    /// </summary>
    internal static partial class ICoreAPIMethods
    {
        /// <summary>
        /// Type.GUID returns the GUID declared for the projected CoreInterface.ICoreAPI type, so
        /// the ID follows that declaration rather than a constant here.
        /// </summary>
        public static global::System.Guid IID => typeof(global::CoreInterface.ICoreAPI).GUID;

        /// <summary>
        /// Each wrapper passes the reference and a fixed slot number; the number must match the
        /// native layout, or a different native method would be called with these arguments.
        /// </summary>
        public static void Initialize(global::WinRT.IObjectReference _obj, string appDataPath, string binPath) => VtableCall.Invoke(_obj, 6, appDataPath, binPath);
        /// <summary>
        /// Methods returning bool use GetBool, void ones use Invoke, and the rest use Get with the
        /// return type, preceded by the argument type when one argument is passed, as in
        /// GetAppProfileFile.
        /// </summary>
        public static bool IsInitialized(global::WinRT.IObjectReference _obj) => VtableCall.GetBool(_obj, 7);
        public static void ShutdownCoreService(global::WinRT.IObjectReference _obj) => VtableCall.Invoke(_obj, 8);
        /// <summary>
        /// Slots 9 and 10 belong to the RaiseUIEvent add and remove and are reached only through
        /// Get_RaiseUIEvent2, so the numbering jumps from 8 to 11 here.
        /// </summary>
        public static global::System.Collections.Generic.IDictionary<string, global::System.Collections.Generic.IList<string>> GetStandardProfile(global::WinRT.IObjectReference _obj) => VtableCall.Get<global::System.Collections.Generic.IDictionary<string, global::System.Collections.Generic.IList<string>>>(_obj, 11);
        public static global::System.Collections.Generic.IDictionary<string, string> GetSettingsUsageTips(global::WinRT.IObjectReference _obj) => VtableCall.Get<global::System.Collections.Generic.IDictionary<string, string>>(_obj, 12);
        public static void UpdateSystemInfo(global::WinRT.IObjectReference _obj) => VtableCall.Invoke(_obj, 13);
        public static global::System.Collections.Generic.IDictionary<string, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>> GetSystemInfo(global::WinRT.IObjectReference _obj) => VtableCall.Get<global::System.Collections.Generic.IDictionary<string, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>>>(_obj, 14);
        public static global::System.Collections.Generic.IDictionary<string, string> GetDriverInfo(global::WinRT.IObjectReference _obj) => VtableCall.Get<global::System.Collections.Generic.IDictionary<string, string>>(_obj, 15);
        /// <summary>
        /// profile and doCreate follow the slot number in the order of the native parameters.
        /// </summary>
        public static bool CreateAppProfile(global::WinRT.IObjectReference _obj, global::CoreInterface.AppProfile profile, bool doCreate) => VtableCall.GetBool(_obj, 16, profile, doCreate);
        public static bool DeleteAppProfile(global::WinRT.IObjectReference _obj, string appName) => VtableCall.GetBool(_obj, 17, appName);
        public static string GetAppProfileFile(global::WinRT.IObjectReference _obj, string appName) => VtableCall.Get<string, string>(_obj, 18, appName);
        public static global::System.Collections.Generic.IDictionary<string, string> GetAppAssocBinaryKeys(global::WinRT.IObjectReference _obj, string appName) => VtableCall.Get<string, global::System.Collections.Generic.IDictionary<string, string>>(_obj, 19, appName);
        public static global::System.Collections.Generic.IDictionary<string, string> GetAppAssocBinaryProfileFiles(global::WinRT.IObjectReference _obj, string appName) => VtableCall.Get<string, global::System.Collections.Generic.IDictionary<string, string>>(_obj, 20, appName);
        public static void UpdateDisplayInfo(global::WinRT.IObjectReference _obj) => VtableCall.Invoke(_obj, 21);
        public static global::System.Collections.Generic.IDictionary<string, string> GetDisplayInfo(global::WinRT.IObjectReference _obj) => VtableCall.Get<global::System.Collections.Generic.IDictionary<string, string>>(_obj, 22);
        /// <summary>
        /// featureName comes before the unsigned level to match the parameter order of slot 23.
        /// </summary>
        public static void SetDisplayConfiguration(global::WinRT.IObjectReference _obj, string featureName, uint level) => VtableCall.Invoke(_obj, 23, featureName, level);

        /// <summary>
        /// Lazily created table from each managed object to its event source; volatile, so a thread
        /// that reads a non-null value also sees the table fully built.
        /// </summary>
        private static volatile ConditionalWeakTable<global::System.Object, ABI.WinRT.Interop.EventSource<global::System.EventHandler<global::CoreInterface.UIEvent>>> _RaiseUIEvent_;
        /// <summary>
        /// Runs only while the field is still null; it first forces the EventHandler&lt;UIEvent&gt;
        /// instantiation to register, so its handler marshaling is in place before any event source
        /// is built.
        /// </summary>
        private static ConditionalWeakTable<global::System.Object, ABI.WinRT.Interop.EventSource<global::System.EventHandler<global::CoreInterface.UIEvent>>> MakeRaiseUIEventTable()
        {
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_EventHandler_1_CoreInterface_UIEvent.EnsureInitialized();
            // If several threads arrive together, CompareExchange stores only the first new table;
            // the other new tables are dropped, and every caller returns the stored one.
            Interlocked.CompareExchange(ref _RaiseUIEvent_, new(), null);
            return _RaiseUIEvent_;
        }
        /// <summary>
        /// The fast path reads the field; only the first access, or a race on it, reaches
        /// MakeRaiseUIEventTable.
        /// </summary>
        private static ConditionalWeakTable<global::System.Object, ABI.WinRT.Interop.EventSource<global::System.EventHandler<global::CoreInterface.UIEvent>>> _RaiseUIEvent => _RaiseUIEvent_ ?? MakeRaiseUIEventTable();
        /// <summary>
        /// GetValue runs the factory only when _thisObj has no entry yet, so the source is built
        /// with the reference from the first call for that object and reused afterwards; the entry
        /// goes away once the object is collected.
        /// </summary>
        internal static unsafe ABI.WinRT.Interop.EventSource<global::System.EventHandler<global::CoreInterface.UIEvent>> Get_RaiseUIEvent2(global::WinRT.IObjectReference _obj, object _thisObj) => _RaiseUIEvent.GetValue(_thisObj, (key) =>
        {
            // ThisPtr points at the native object, whose first field is its vtable pointer, so one
            // dereference yields the table of function pointers.
            var ThisPtr = _obj.ThisPtr;
            // Slot 9 is the native add, taking (this, handler, out token), and slot 10 the remove,
            // taking (this, token), each returning an HRESULT; these two typed pointers are what
            // the event source calls.
            return new ABI.WinRT.Interop.EventHandlerEventSource<global::CoreInterface.UIEvent>(_obj, (*(delegate* unmanaged[Stdcall]<IntPtr, IntPtr, global::WinRT.EventRegistrationToken*, int>**)ThisPtr)[9], (*(delegate* unmanaged[Stdcall]<IntPtr, global::WinRT.EventRegistrationToken, int>**)ThisPtr)[10], 0);
        });
    }
}
