/*
 * Lets managed code call, and pass around, a logger implemented on the Windows Runtime side. The
 * ABI.CoreInterface.Logger struct converts between the projected Logger class and raw interface
 * pointers, singly or in arrays, and releases what it created. A call on the projected interface
 * goes through the ABI ILogger default members. These fetch the object reference for
 * CoreInterface.ILogger and hand it to ILoggerMethods, which dispatches to a fixed vtable slot.
 * The IID used for marshaling is read from the Guid attribute on CoreInterface.ILogger, so that
 * attribute and the ABI interface's Guid must stay identical.
 */
using System;
using System.Runtime.InteropServices;
using WinRT;
using WinRT.Interop;
namespace ABI.CoreInterface
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct Logger
    {
        /// <summary>
        /// A null logger yields a default reference, so GetAbi and the dispose helpers must accept
        /// null.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::CoreInterface.Logger obj) => obj is not null ? global::WinRT.MarshalInspectable<global::CoreInterface.Logger >.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, ABI.CoreInterface.ILoggerMethods.IID, true) : default;
        /// <summary>
        /// There is no null check here, which is why FromManaged tests for null before calling it.
        /// </summary>
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::CoreInterface.Logger obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, ABI.CoreInterface.ILoggerMethods.IID, true);
        public static nint GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default;

        public static global::CoreInterface.Logger FromAbi(nint thisPtr) => global::CoreInterface.Logger.FromAbi(thisPtr);
        /// <summary>
        /// Detaching hands the raw pointer to the caller, who then owns that reference and releases
        /// it, for example with DisposeAbi. A null logger gives a zero pointer.
        /// </summary>
        public static nint FromManaged(global::CoreInterface.Logger obj) => obj is not null ? CreateMarshaler2(obj).Detach() : default;
        /// <summary>
        /// Each element is marshaled through CreateMarshaler2. The result is released with
        /// DisposeMarshalerArray.
        /// </summary>
        public static global::WinRT.MarshalInterfaceHelper<global::CoreInterface.Logger>.MarshalerArray CreateMarshalerArray(global::CoreInterface.Logger[] array) => global::WinRT.MarshalInterfaceHelper<global::CoreInterface.Logger>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::CoreInterface.Logger>.GetAbiArray(box);
        public static global::CoreInterface.Logger[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::CoreInterface.Logger>.FromAbiArray(box, FromAbi);

        public static void CopyAbiArray(global::CoreInterface.Logger[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::CoreInterface.Logger>.CopyAbiArray(array, box, FromAbi);
        /// <summary>
        /// Produces a length and a native buffer with one detached pointer per element, made by
        /// FromManaged. The matching release is DisposeAbiArray.
        /// </summary>
        public static (int length, nint data) FromManagedArray(global::CoreInterface.Logger[] array) => global::WinRT.MarshalInterfaceHelper<global::CoreInterface.Logger>.FromManagedArray(array, (o) => FromManaged(o));

        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::CoreInterface.Logger>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::CoreInterface.Logger>.DisposeMarshalerArray(array);
        public static void DisposeAbi(nint abi) => MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => MarshalInspectable<object>.DisposeAbiArray(box);
    }
}
namespace CoreInterface
{
    [global::WinRT.WindowsRuntimeHelperType(typeof(ABI.CoreInterface.ILogger))]
    [Guid("5C43FC3F-BFD0-5A58-A594-01E3C77EA035")]
    [global::WinRT.WindowsRuntimeType("CoreInterface")]
    internal interface ILogger
    {
        void LogD(string tag, string logStatement);
        void LogI(string tag, string logStatement);
        void LogW(string tag, string logStatement);
        void LogE(string tag, string logStatement);
    }
}
namespace ABI.CoreInterface
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class LoggerRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Wraps an incoming IInspectable in the projected Logger class, passing along the object
        /// reference it already holds.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::CoreInterface.Logger(inspectable.ObjRef);
    }
}
namespace ABI.CoreInterface
{
    [global::System.Runtime.InteropServices.DynamicInterfaceCastableImplementation]
    [Guid("5C43FC3F-BFD0-5A58-A594-01E3C77EA035")]
    internal interface ILogger : global::CoreInterface.ILogger
    {
        /// <summary>
        /// The cast to IWinRTObject relies on this default implementation being reached only
        /// through a dynamic interface cast on a WinRT object. The type handle selects that
        /// object's reference for ILogger.
        /// </summary>
        private static IObjectReference ObjRef(object self) => ((IWinRTObject)self).GetObjectReferenceForType(typeof(global::CoreInterface.ILogger).TypeHandle);

        void global::CoreInterface.ILogger.LogD(string tag, string logStatement) => ILoggerMethods.LogD(ObjRef(this), tag, logStatement);
        void global::CoreInterface.ILogger.LogI(string tag, string logStatement) => ILoggerMethods.LogI(ObjRef(this), tag, logStatement);
        void global::CoreInterface.ILogger.LogW(string tag, string logStatement) => ILoggerMethods.LogW(ObjRef(this), tag, logStatement);
        void global::CoreInterface.ILogger.LogE(string tag, string logStatement) => ILoggerMethods.LogE(ObjRef(this), tag, logStatement);
    }

    /// <summary>
    /// LogD, LogI, LogW and LogE from vtable slot 6.
    /// </summary>
    internal static class ILoggerMethods
    {
        public static Guid IID => typeof(global::CoreInterface.ILogger).GUID;

        /// <summary>
        /// Slots 0 to 5 belong to IUnknown and IInspectable, so the first ILogger method sits at 6.
        /// LogD through LogE take slots 6 to 9 in declaration order, and reordering the native
        /// interface would call the wrong method.
        /// </summary>
        public static void LogD(IObjectReference _obj, string tag, string logStatement) => VtableCall.Invoke(_obj, 6, tag, logStatement);
        public static void LogI(IObjectReference _obj, string tag, string logStatement) => VtableCall.Invoke(_obj, 7, tag, logStatement);
        public static void LogW(IObjectReference _obj, string tag, string logStatement) => VtableCall.Invoke(_obj, 8, tag, logStatement);
        public static void LogE(IObjectReference _obj, string tag, string logStatement) => VtableCall.Invoke(_obj, 9, tag, logStatement);
    }
}
