/*
 * Native GDI+ startup input and output structs; field order and types must match the native
 * layout.
 */
namespace Windows.Win32.Graphics.GdiPlus
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.49-beta+91f5c15987")]
    internal unsafe partial struct GdiplusStartupInput
    {
        internal uint GdiplusVersion;

        internal nint DebugEventCallback;

        internal global::Windows.Win32.Foundation.BOOL SuppressBackgroundThread;

        internal global::Windows.Win32.Foundation.BOOL SuppressExternalCodecs;
    }

    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.49-beta+91f5c15987")]
    internal unsafe partial struct GdiplusStartupOutput
    {
        internal nint NotificationHook;

        internal nint NotificationUnhook;
    }
}
