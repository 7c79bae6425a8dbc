/*
 * Declares the core service contract that the client calls across the Windows Runtime boundary. It
 * covers setup and shutdown, system, driver and display information, app profiles and display
 * settings, plus the UIEvent notification and the UIEventType codes that notification carries.
 */
using WinRT;
using WinRT.Interop;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace CoreInterface
{
    [WindowsRuntimeHelperType(typeof(ABI.CoreInterface.ICoreAPI))]
    [Guid("CE5C4C93-2B11-5FF3-9ACD-965EF307CA38")]
    [WindowsRuntimeType("CoreInterface")]
    internal interface ICoreAPI
    {
        void Initialize(string appDataPath, string binPath);
        bool IsInitialized();
        void ShutdownCoreService();
        IDictionary<string, IList<string>> GetStandardProfile();
        IDictionary<string, string> GetSettingsUsageTips();
        void UpdateSystemInfo();
        IDictionary<string, IList<IDictionary<string, PropertyDetails>>> GetSystemInfo();
        IDictionary<string, string> GetDriverInfo();
        bool CreateAppProfile(AppProfile profile, bool doCreate);
        bool DeleteAppProfile(string appName);
        string GetAppProfileFile(string appName);
        IDictionary<string, string> GetAppAssocBinaryKeys(string appName);
        IDictionary<string, string> GetAppAssocBinaryProfileFiles(string appName);
        void UpdateDisplayInfo();
        IDictionary<string, string> GetDisplayInfo();
        void SetDisplayConfiguration(string featureName, uint level);
        
        /// <summary>
        /// Handlers receive a UIEvent whose type field holds one of the UIEventType values below.
        /// </summary>
        event EventHandler<UIEvent> RaiseUIEvent;
    }

    [WinRTExposedType(typeof(global::WinRT.EnumTypeDetails<UIEventType>))]
    [global::WinRT.WindowsRuntimeType("CoreInterface")]
    public enum UIEventType
    {
        /// <summary>
        /// These explicit numbers are what cross the boundary as a 32-bit value, as the UIEvent
        /// signature states, so existing values must not change.
        /// </summary>
        SystemInfoReady = 0,
        CoreServiceReady = 1,
        CreateAppProfileComplete = 2,
        DeleteAppProfileComplete = 3,
        DisplayInfoReady = 4,
    }
}
