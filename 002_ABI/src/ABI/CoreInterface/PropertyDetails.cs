/*
 * Lets managed code hold and edit a property record (a metric, its value, a tooltip and a priority
 * flag) that lives on the Windows Runtime side. The ABI.CoreInterface.PropertyDetails struct
 * converts between the projected PropertyDetails class and raw interface pointers, singly or in
 * arrays, and frees what it creates. Property reads and writes on the projected interface land in
 * the ABI IPropertyDetails default members. These look up the object reference for
 * CoreInterface.IPropertyDetails and pass it to IPropertyDetailsMethods. That class maps each
 * getter and setter to a fixed vtable slot, so the slot numbers depend on the property order of
 * the native interface.
 */
using System;
using System.Runtime.InteropServices;
using WinRT;
using WinRT.Interop;
namespace ABI.CoreInterface
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct PropertyDetails
    {
        /// <summary>
        /// A null record yields a default reference, and GetAbi turns a null reference into a zero
        /// pointer, so null crosses the boundary as a null interface pointer.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::CoreInterface.PropertyDetails obj) => obj is not null ? global::WinRT.MarshalInspectable<global::CoreInterface.PropertyDetails >.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, ABI.CoreInterface.IPropertyDetailsMethods.IID, true) : default;
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::CoreInterface.PropertyDetails obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, ABI.CoreInterface.IPropertyDetailsMethods.IID, true);
        public static nint GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default;

        public static global::CoreInterface.PropertyDetails FromAbi(nint thisPtr) => global::CoreInterface.PropertyDetails.FromAbi(thisPtr);
        /// <summary>
        /// The detached pointer belongs to the caller and must be released, for example through
        /// DisposeAbi. A null record gives zero without touching the marshaler.
        /// </summary>
        public static nint FromManaged(global::CoreInterface.PropertyDetails obj) => obj is not null ? CreateMarshaler2(obj).Detach() : default;
        public static global::WinRT.MarshalInterfaceHelper<global::CoreInterface.PropertyDetails>.MarshalerArray CreateMarshalerArray(global::CoreInterface.PropertyDetails[] array) => global::WinRT.MarshalInterfaceHelper<global::CoreInterface.PropertyDetails>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::CoreInterface.PropertyDetails>.GetAbiArray(box);
        /// <summary>
        /// Each native pointer in the box is turned back into a projected object through FromAbi.
        /// </summary>
        public static global::CoreInterface.PropertyDetails[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::CoreInterface.PropertyDetails>.FromAbiArray(box, FromAbi);

        /// <summary>
        /// Fills the caller's existing array from the native data, using FromAbi for each element.
        /// </summary>
        public static void CopyAbiArray(global::CoreInterface.PropertyDetails[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::CoreInterface.PropertyDetails>.CopyAbiArray(array, box, FromAbi);
        public static (int length, nint data) FromManagedArray(global::CoreInterface.PropertyDetails[] array) => global::WinRT.MarshalInterfaceHelper<global::CoreInterface.PropertyDetails>.FromManagedArray(array, (o) => FromManaged(o));

        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::CoreInterface.PropertyDetails>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::CoreInterface.PropertyDetails>.DisposeMarshalerArray(array);
        public static void DisposeAbi(nint abi) => MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => MarshalInspectable<object>.DisposeAbiArray(box);
    }
}
namespace CoreInterface
{
    [global::WinRT.WindowsRuntimeHelperType(typeof(ABI.CoreInterface.IPropertyDetails))]
    [Guid("6324548C-F04D-5E5B-AF12-826B1A3CEE6F")]
    [global::WinRT.WindowsRuntimeType("CoreInterface")]
    internal interface IPropertyDetails
    {
        bool IsVizPriority { get; set; }
        string Metric { get; set; }
        string ToolTip { get; set; }
        string Value { get; set; }
    }
}
namespace ABI.CoreInterface
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class PropertyDetailsRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Builds the projected PropertyDetails around the object reference already held by the
        /// incoming IInspectable.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::CoreInterface.PropertyDetails(inspectable.ObjRef);
    }
}
namespace ABI.CoreInterface
{
    [global::System.Runtime.InteropServices.DynamicInterfaceCastableImplementation]
    [Guid("6324548C-F04D-5E5B-AF12-826B1A3CEE6F")]
    internal interface IPropertyDetails : global::CoreInterface.IPropertyDetails
    {
        /// <summary>
        /// The type handle of CoreInterface.IPropertyDetails picks the interface reference on the
        /// underlying WinRT object. The cast to IWinRTObject relies on this implementation being
        /// reached only through a dynamic interface cast on such an object.
        /// </summary>
        private static IObjectReference ObjRef(object self) => ((IWinRTObject)self).GetObjectReferenceForType(typeof(global::CoreInterface.IPropertyDetails).TypeHandle);

        /// <summary>
        /// Every get and set fetches the reference and makes one native call. No value is kept on
        /// the managed side, so two reads can differ if the native object changes in between.
        /// </summary>
        bool global::CoreInterface.IPropertyDetails.IsVizPriority { get => IPropertyDetailsMethods.get_IsVizPriority(ObjRef(this)); set => IPropertyDetailsMethods.set_IsVizPriority(ObjRef(this), value); }
        string global::CoreInterface.IPropertyDetails.Metric { get => IPropertyDetailsMethods.get_Metric(ObjRef(this)); set => IPropertyDetailsMethods.set_Metric(ObjRef(this), value); }
        string global::CoreInterface.IPropertyDetails.ToolTip { get => IPropertyDetailsMethods.get_ToolTip(ObjRef(this)); set => IPropertyDetailsMethods.set_ToolTip(ObjRef(this), value); }
        string global::CoreInterface.IPropertyDetails.Value { get => IPropertyDetailsMethods.get_Value(ObjRef(this)); set => IPropertyDetailsMethods.set_Value(ObjRef(this), value); }
    }

    /// <summary>
    /// The get and put of each property, in declaration order from vtable slot 6.
    /// </summary>
    internal static class IPropertyDetailsMethods
    {
        public static Guid IID => typeof(global::CoreInterface.IPropertyDetails).GUID;

        /// <summary>
        /// Each property takes two consecutive slots, getter then setter, starting at 6 after the
        /// three IUnknown and three IInspectable slots. For Value, the fourth property, the getter
        /// is at 6 + 2 × 3 = 12 and the setter at 13.
        /// </summary>
        public static bool get_IsVizPriority(IObjectReference _obj) => VtableCall.GetBool(_obj, 6);
        /// <summary>
        /// The boolean property goes through the dedicated GetBool and SetBool helpers, while the
        /// three string properties use Get and Invoke.
        /// </summary>
        public static void set_IsVizPriority(IObjectReference _obj, bool value) => VtableCall.SetBool(_obj, 7, value);
        public static string get_Metric(IObjectReference _obj) => VtableCall.Get<string>(_obj, 8);
        /// <summary>
        /// The string setter passes the value as the only argument of the general Invoke helper.
        /// </summary>
        public static void set_Metric(IObjectReference _obj, string value) => VtableCall.Invoke(_obj, 9, value);
        public static string get_ToolTip(IObjectReference _obj) => VtableCall.Get<string>(_obj, 10);
        public static void set_ToolTip(IObjectReference _obj, string value) => VtableCall.Invoke(_obj, 11, value);
        public static string get_Value(IObjectReference _obj) => VtableCall.Get<string>(_obj, 12);
        public static void set_Value(IObjectReference _obj, string value) => VtableCall.Invoke(_obj, 13, value);
    }
}
