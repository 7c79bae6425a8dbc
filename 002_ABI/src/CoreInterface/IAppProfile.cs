/*
 * Declares the projected shape of an application profile: its name, executable details, install
 * date and profile file, plus string lists and maps for associated binaries and profile settings.
 * The ABI.CoreInterface.IAppProfile helper named in the attribute carries the native calls for
 * these properties.
 */
using System;
using System.Runtime.InteropServices;
using WinRT;
using WinRT.Interop;
using System.Collections.Generic;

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
