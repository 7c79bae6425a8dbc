/*
 * Builds a short per-device identifier for telemetry by CRC32-hashing the MAC address of the first
 * Ethernet adapter, and holds the fixed strings that telemetry events are tagged with.
 * GetUniqueHash calls GetNetworkInterface only while its static cache is empty, then returns the
 * cached lowercase hex. TelemetryStringConsts groups actions, events, event types, labels and
 * screen names as nested constants, and builds a user-agent string.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;

namespace SnapdragonControl
{

    public class TelemetryUtils
    {
        /// <summary>
        /// An empty MAC string is still hashed and cached, so every machine without an Ethernet
        /// adapter gets the same identifier.
        /// </summary>
        public static string GetUniqueHash()
        {
            if (string.IsNullOrEmpty(m_uniqueHash))
            {
                string? networkInterface = GetNetworkInterface();
                var crc32 = new System.IO.Hashing.Crc32();
                byte[] file = Encoding.UTF8.GetBytes(networkInterface);
                crc32.Append(file);
                var result = crc32.GetCurrentHash();
                // Crc32 returns its 4 bytes little-endian, and reversing them makes the hex read
                // as the usual big-endian number, e.g. bytes 78 56 34 12 become "12345678".
                Array.Reverse(result);
                // Removing BitConverter's dashes and lowering the case gives exactly 8 lowercase
                // hex digits.
                m_uniqueHash = BitConverter.ToString(result).Replace("-", "").ToLower();
            }
            return m_uniqueHash;

        }


        /// <summary>
        /// Formats the MAC address as uppercase hex pairs joined by dashes, e.g. bytes 0A 1B 2C
        /// become "0A-1B-2C", and returns an empty string when no Ethernet adapter is found.
        /// </summary>
        public static string GetNetworkInterface()
        {
            string networkInfo = "";
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            if (nics == null || nics.Length < 1)
            {
                return networkInfo;
            }
            foreach (NetworkInterface adapter in nics)
            {
                if (adapter.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                    continue;

                var ipProp = adapter.GetIPProperties();
                var phys = adapter.GetPhysicalAddress();
                byte[] addressBytes = phys.GetAddressBytes();
                for (int i = 0; i < addressBytes.Length; i++)
                {
                    networkInfo += addressBytes[i].ToString("X2");
                    if (i != addressBytes.Length - 1)
                    {
                        networkInfo += "-";
                    }
                }
                // Stops at the first Ethernet adapter even if its address is empty, so the
                // enumeration order decides which MAC is used.
                break;
            }
            return networkInfo;
        }

        /// <summary>
        /// This field is shared by all callers for the whole process.
        /// </summary>
        private static string m_uniqueHash = "";


    }

    public static class TelemetryStringConsts
    {
        public const string ServerName = "Snapdragon Control Desktop App";
        public const string Domain = "vendor.example";
        /// <summary>
        /// The user-agent string is rebuilt on each call, and the spaces inside the parentheses and
        /// the trailing space are part of it.
        /// </summary>
        public static string UserAgent() => "ACP v" + Models.Manager.AppUpdateModel.GetInstalledAppVersion() + " ( " + Windows.System.Profile.AnalyticsInfo.VersionInfo.DeviceFamily + " , " + Windows.System.Profile.AnalyticsInfo.VersionInfo.ProductName + " ) ";

        public const string LoginStatus = "not_logged_in";
        public const string PageLoadTime = "0";
        public const string LanguageCode = "en";

        public static class Action
        {

            public const string Launch = "launch";
            public const string Create = "create";
            public const string Click = "click";
            public const string Close = "close";

        }

        public static class AuthState
        {

            public const string Authenticated = "authenticated";
            public const string NonAuthenticated = "non-authenticated";

        }

        public static class Event
        {

            public const string AppLaunch = "launch app";
            public const string AppProfileCreate = "create profile app";
            public const string AppClickToAction = "cta";
            public const string AppClose = "close app";

        }
        public static class EventLabelAndDetails
        {

            public const string CheckForUpdate = "Check for update";
            public const string Update = "Update";
            public const string ACPApp = "Snapdragon Control Panel";
            public const string AdrenoGPUDriver = "Adreno GPU Driver";

        }

        /// <summary>
        /// Each key pairs by name with an Event entry, except ScreenView, which has no Event
        /// counterpart.
        /// </summary>
        public static class EventType
        {

            public const string AppLaunch = "app.launch";
            public const string AppProfileCreate = "app.createProfile";
            public const string AppClickToAction = "app.interaction";
            public const string AppClose = "app.close";
            public const string ScreenView = "app.screenViews";
        }
        /// <summary>
        /// All screen names share the qc:app:acp prefix.
        /// </summary>
        public static class ScreenName
        {

            public const string Games = "qc:app:acp:games";
            public const string Graphics = "qc:app:acp:graphics";
            public const string Software = "qc:app:acp:software";
            public const string SystemInfo = "qc:app:acp:systemInfo";
            public const string Preferences = "qc:app:acp:preferences";
        }
    }
}
