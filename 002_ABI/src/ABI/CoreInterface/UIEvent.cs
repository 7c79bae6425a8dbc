/*
 * Carries an event record (a type code, an application name and a success flag) across the Windows
 * Runtime boundary. The ABI struct mirrors the managed UIEvent, holding the name as a native
 * string handle and the flag as a byte. CreateMarshaler builds a Marshaler that keeps the native
 * string alive alongside the ABI value until Dispose runs. FromManaged instead creates a handle
 * that the caller must free with DisposeAbi. FromAbi converts a native value back into a managed
 * copy.
 */
using System;
using System.Runtime.InteropServices;
using WinRT;
using WinRT.Interop;
namespace ABI.CoreInterface
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct UIEvent
    {
        /// <summary>
        /// The Marshaler owns the string marshaler whose handle is copied into __abi, so __abi is
        /// valid only until Dispose runs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Marshaler
        {
            public global::WinRT.MarshalString _appName;
            public global::ABI.CoreInterface.UIEvent __abi;

            public void Dispose()
            {
                global::WinRT.MarshalString.DisposeMarshaler(this._appName);
            }
        }

        /// <summary>
        /// The field order matches the signature enum, string, bool. success is a byte because the
        /// Windows Runtime boolean is one byte wide.
        /// </summary>
        public global::CoreInterface.UIEventType type;
        public nint appName;
        public byte success;

        public static unsafe global::ABI.CoreInterface.UIEvent.Marshaler CreateMarshaler(global::CoreInterface.UIEvent arg)
        {
            Marshaler __this_as_marshaler = default;
            bool __marshaled_successfully = false;
            // If creating the string or the ABI value throws, the finally block disposes the
            // partly built marshaler so the string is not leaked. On success the flag is set
            // before returning, and ownership passes to the caller.
            try
            {
                __this_as_marshaler._appName = MarshalString.CreateMarshaler(arg.appName);
                __this_as_marshaler.__abi = new global::ABI.CoreInterface.UIEvent
                {
                    @type = arg.type,
                    appName = MarshalString.GetAbi(__this_as_marshaler._appName),
                    success = arg.success ? (byte)1 : (byte)0,
                };
                __marshaled_successfully = true;
                return __this_as_marshaler;
            }
            finally
            {
                if (!__marshaled_successfully)
                    __this_as_marshaler.Dispose();
            }
        }

        public static global::ABI.CoreInterface.UIEvent GetAbi(global::ABI.CoreInterface.UIEvent.Marshaler m) => m.__abi;

        public static global::CoreInterface.UIEvent FromAbi(global::ABI.CoreInterface.UIEvent arg)
        {
            return new global::CoreInterface.UIEvent
            {
                @type = arg.type,
                appName = MarshalString.FromAbi(arg.appName),
                success = (arg.success != 0),
            };
        }

        /// <summary>
        /// The new string handle belongs to whoever receives this value and is released with
        /// DisposeAbi.
        /// </summary>
        public static global::ABI.CoreInterface.UIEvent FromManaged(global::CoreInterface.UIEvent arg) => new global::ABI.CoreInterface.UIEvent
        {
            @type = arg.type,
            appName = MarshalString.FromManaged(arg.appName),
            success = arg.success ? (byte)1 : (byte)0,
        };

        /// <summary>
        /// dest must point to writable memory that can hold one ABI UIEvent. The copied string
        /// handle still belongs to the marshaler.
        /// </summary>
        public static unsafe void CopyAbi(global::ABI.CoreInterface.UIEvent.Marshaler arg, IntPtr dest) => *(global::ABI.CoreInterface.UIEvent*)dest = GetAbi(arg);

        public static unsafe void CopyManaged(global::CoreInterface.UIEvent arg, IntPtr dest) => *(global::ABI.CoreInterface.UIEvent*)dest.ToPointer() = FromManaged(arg);

        public static void DisposeMarshaler(global::ABI.CoreInterface.UIEvent.Marshaler m) => m.Dispose();

        public static void DisposeAbi(global::ABI.CoreInterface.UIEvent abi) => MarshalString.DisposeAbi(abi.appName);
    }
}
namespace CoreInterface
{
    [global::WinRT.WindowsRuntimeHelperType(typeof(ABI.CoreInterface.UIEvent))]
    [WinRTExposedType(typeof(global::WinRT.StructTypeDetails<global::CoreInterface.UIEvent, ABI.CoreInterface.UIEvent>))]
    [global::WinRT.WindowsRuntimeType("CoreInterface", "struct(CoreInterface.UIEvent;enum(CoreInterface.UIEventType;i4);string;b1)")]
    public struct UIEvent : IEquatable<UIEvent>
    {
        public UIEventType type;
        public string appName;
        public bool success;
        public UIEvent(UIEventType _type, string _appName, bool _success) {
            this.type = _type;
            this.appName = _appName;
            this.success = _success;
        }
        public static bool operator==(UIEvent x, UIEvent y) {
            // Names compare by value with ==, which also treats two null names as equal. Equals
            // and both operators route through this check, so they always agree.
            return (x.type == y.type) && (x.appName == y.appName) && (x.success == y.success);
        }
        public static bool operator!=(UIEvent x, UIEvent y) {
            return !(x == y);
        }
        public bool Equals(UIEvent other) {
            return this == other;
        }
        public override bool Equals(object obj) {
            if (obj is UIEvent mightBeMe) {
                return this == mightBeMe;
            }
            return false;
        }
        public override int GetHashCode() {
            int hash = 0;
            hash ^= this.type.GetHashCode();
            // The three field hashes are combined with XOR, and a null name adds 0. Equal events
            // therefore always produce the same hash, as the equality above requires.
            hash ^= this.appName?.GetHashCode() ?? 0;
            hash ^= this.success.GetHashCode();
            return hash;
        }
    }
}
