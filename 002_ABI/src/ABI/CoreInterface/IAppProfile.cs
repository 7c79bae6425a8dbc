/*
 * Lets managed code treat a native object as CoreInterface.IAppProfile. When such an object is
 * cast to that interface, the runtime uses the default members declared here. Each property
 * accessor looks up the object's reference for the interface and hands it to a helper in
 * IAppProfileMethods, which calls one vtable slot through VtableCall. Strings and collections are
 * converted by the marshalers on every call, and nothing is cached between calls, so each read or
 * write is one native call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WinRT;

namespace ABI.CoreInterface
{
    /// <summary>
    /// The runtime picks this type as the implementation when an object that implements
    /// IDynamicInterfaceCastable is cast to CoreInterface.IAppProfile, so every member it needs is
    /// given a body here.
    /// </summary>
    [DynamicInterfaceCastableImplementation]
    [Guid("7EC126A9-D4FC-551F-A085-1140A475D1B6")]
    internal interface IAppProfile : global::CoreInterface.IAppProfile
    {
        /// <summary>
        /// self must be an IWinRTObject, or the cast throws InvalidCastException. The reference is
        /// requested for the projected interface's type handle, so the vtable used is that of
        /// CoreInterface.IAppProfile, whatever interface the object was first obtained through.
        /// </summary>
        private static IObjectReference ObjRef(object self) => ((IWinRTObject)self).GetObjectReferenceForType(typeof(global::CoreInterface.IAppProfile).TypeHandle);

        string global::CoreInterface.IAppProfile.AppName { get => IAppProfileMethods.get_AppName(ObjRef(this)); set => IAppProfileMethods.set_AppName(ObjRef(this), value); }
        /// <summary>
        /// The getter returns whatever Marshaler makes of the interface pointer the callee hands
        /// back. The setter passes the given list through a marshaler that lives only for that
        /// call.
        /// </summary>
        IList<string> global::CoreInterface.IAppProfile.AssociatedBinaries { get => IAppProfileMethods.get_AssociatedBinaries(ObjRef(this)); set => IAppProfileMethods.set_AssociatedBinaries(ObjRef(this), value); }
        IDictionary<string, string> global::CoreInterface.IAppProfile.AssociatedBinaryKeys { get => IAppProfileMethods.get_AssociatedBinaryKeys(ObjRef(this)); set => IAppProfileMethods.set_AssociatedBinaryKeys(ObjRef(this), value); }
        IDictionary<string, string> global::CoreInterface.IAppProfile.AssociatedBinaryProfileFiles { get => IAppProfileMethods.get_AssociatedBinaryProfileFiles(ObjRef(this)); set => IAppProfileMethods.set_AssociatedBinaryProfileFiles(ObjRef(this), value); }
        string global::CoreInterface.IAppProfile.ExeName { get => IAppProfileMethods.get_ExeName(ObjRef(this)); set => IAppProfileMethods.set_ExeName(ObjRef(this), value); }
        string global::CoreInterface.IAppProfile.ExePath { get => IAppProfileMethods.get_ExePath(ObjRef(this)); set => IAppProfileMethods.set_ExePath(ObjRef(this), value); }
        string global::CoreInterface.IAppProfile.InstallDate { get => IAppProfileMethods.get_InstallDate(ObjRef(this)); set => IAppProfileMethods.set_InstallDate(ObjRef(this), value); }
        IDictionary<string, string> global::CoreInterface.IAppProfile.Profile { get => IAppProfileMethods.get_Profile(ObjRef(this)); set => IAppProfileMethods.set_Profile(ObjRef(this), value); }
        string global::CoreInterface.IAppProfile.ProfileFile { get => IAppProfileMethods.get_ProfileFile(ObjRef(this)); set => IAppProfileMethods.set_ProfileFile(ObjRef(this), value); }
    }

    /// <summary>
    /// The get and put of each property, in declaration order from vtable slot 6.
    /// </summary>
    internal static class IAppProfileMethods
    {
        /// <summary>
        /// Read through Type.GUID from the GuidAttribute of the projected interface.
        /// </summary>
        public static Guid IID => typeof(global::CoreInterface.IAppProfile).GUID;

        /// <summary>
        /// Slots 0 to 5 belong to IUnknown and IInspectable, so the first property starts at 6.
        /// Property n, counted from 0, reads at 6 + 2n and writes at 7 + 2n; for example, ExeName
        /// (n = 4) uses slots 14 and 15.
        /// </summary>
        public static string get_AppName(IObjectReference _obj) => VtableCall.Get<string>(_obj, 6);
        public static void set_AppName(IObjectReference _obj, string value) => VtableCall.Invoke(_obj, 7, value);
        /// <summary>
        /// The returned pointer is converted and then released inside VtableCall.FromAbi.
        /// </summary>
        public static IList<string> get_AssociatedBinaries(IObjectReference _obj) => VtableCall.Get<IList<string>>(_obj, 8);
        public static void set_AssociatedBinaries(IObjectReference _obj, IList<string> value) => VtableCall.Invoke(_obj, 9, value);
        public static IDictionary<string, string> get_AssociatedBinaryKeys(IObjectReference _obj) => VtableCall.Get<IDictionary<string, string>>(_obj, 10);
        public static void set_AssociatedBinaryKeys(IObjectReference _obj, IDictionary<string, string> value) => VtableCall.Invoke(_obj, 11, value);
        public static IDictionary<string, string> get_AssociatedBinaryProfileFiles(IObjectReference _obj) => VtableCall.Get<IDictionary<string, string>>(_obj, 12);
        public static void set_AssociatedBinaryProfileFiles(IObjectReference _obj, IDictionary<string, string> value) => VtableCall.Invoke(_obj, 13, value);
        public static string get_ExeName(IObjectReference _obj) => VtableCall.Get<string>(_obj, 14);
        public static void set_ExeName(IObjectReference _obj, string value) => VtableCall.Invoke(_obj, 15, value);
        public static string get_ExePath(IObjectReference _obj) => VtableCall.Get<string>(_obj, 16);
        public static void set_ExePath(IObjectReference _obj, string value) => VtableCall.Invoke(_obj, 17, value);
        public static string get_InstallDate(IObjectReference _obj) => VtableCall.Get<string>(_obj, 18);
        public static void set_InstallDate(IObjectReference _obj, string value) => VtableCall.Invoke(_obj, 19, value);
        public static IDictionary<string, string> get_Profile(IObjectReference _obj) => VtableCall.Get<IDictionary<string, string>>(_obj, 20);
        public static void set_Profile(IObjectReference _obj, IDictionary<string, string> value) => VtableCall.Invoke(_obj, 21, value);
        /// <summary>
        /// ProfileFile is the ninth property (n = 8), so it takes the last two slots, 22 and 23.
        /// </summary>
        public static string get_ProfileFile(IObjectReference _obj) => VtableCall.Get<string>(_obj, 22);
        public static void set_ProfileFile(IObjectReference _obj, string value) => VtableCall.Invoke(_obj, 23, value);
    }
}
