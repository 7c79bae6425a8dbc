/*
 * Extended window style bits as flags that combine with bitwise OR; some members are unions of
 * others.
 */
namespace Windows.Win32.UI.WindowsAndMessaging
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.49-beta+91f5c15987")]
    [global::System.FlagsAttribute]
    internal enum WINDOW_EX_STYLE : uint
    {
        WS_EX_DLGMODALFRAME = 1,
        WS_EX_NOPARENTNOTIFY = 4,
        WS_EX_TOPMOST = 8,
        WS_EX_ACCEPTFILES = 16,
        WS_EX_TRANSPARENT = 32,
        WS_EX_MDICHILD = 64,
        WS_EX_TOOLWINDOW = 128,
        WS_EX_WINDOWEDGE = 256,
        WS_EX_CLIENTEDGE = 512,
        WS_EX_CONTEXTHELP = 1024,
        WS_EX_RIGHT = 4096,
        /// <summary>
        /// Zero-valued members such as this are defaults, and HasFlag with a zero value is always
        /// true.
        /// </summary>
        WS_EX_LEFT = 0,
        WS_EX_RTLREADING = 8192,
        WS_EX_LTRREADING = 0,
        WS_EX_LEFTSCROLLBAR = 16384,
        WS_EX_RIGHTSCROLLBAR = 0,
        WS_EX_CONTROLPARENT = 65536,
        WS_EX_STATICEDGE = 131072,
        WS_EX_APPWINDOW = 262144,
        /// <summary>
        /// 256 OR 512 gives 768.
        /// </summary>
        WS_EX_OVERLAPPEDWINDOW = WS_EX_WINDOWEDGE | WS_EX_CLIENTEDGE, /* 0x300 */
        /// <summary>
        /// 256 OR 128 OR 8 gives 392.
        /// </summary>
        WS_EX_PALETTEWINDOW = WS_EX_WINDOWEDGE | WS_EX_TOOLWINDOW | WS_EX_TOPMOST, /* 0x188 */
        WS_EX_LAYERED = 524288,
        WS_EX_NOINHERITLAYOUT = 1048576,
        WS_EX_NOREDIRECTIONBITMAP = 2097152,
        WS_EX_LAYOUTRTL = 4194304,
        WS_EX_COMPOSITED = 33554432,
        WS_EX_NOACTIVATE = 134217728,
    }
}
