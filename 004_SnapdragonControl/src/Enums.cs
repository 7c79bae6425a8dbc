/*
 * Numeric codes for telemetry events, app and driver update progress and display panel type, plus
 * string keys for display features. Download and install statuses step from None through Initiated
 * and an in-progress state to done, numbered 0 to 3.
 */
namespace SnapdragonControl
{
    public enum ACPTelemetryEvents
    {
        ACPLaunch = 0,
        DriverCheckForUpdate = 1,
        DriverUpdate = 2,
        ACPCheckForUpdate = 3,
        ACPUpdate = 4,
        AppProfileCreate = 5,
        ACPClose = 6,
        ScreenView = 7,
    }

    public enum AppDownloadStatus
    {
        None = 0,
        Initiated = 1,
        Downloading = 2,
        Downloaded = 3,
        // The page's name for a new version that is not downloaded yet.
        NotFound = None,
    }

    public enum AppInstallStatus
    {
        None = 0,
        Initiated = 1,
        Installing = 2,
        Installed = 3,
    }

    public enum DisplayType
    {
        OLED = 0,
        LCD = 1,
        /// <summary>
        /// Numbered after the two panel kinds, so 0 and 1 are the only known types.
        /// </summary>
        Unknown = 2,
    }

    public enum DriverDownloadStatus
    {
        None = 0,
        Initiated = 1,
        Downloading = 2,
        Downloaded = 3,
        // The page's name for a new version that is not downloaded yet.
        NotFound = None,
    }

    public enum DriverInstallStatus
    {
        None = 0,
        Initiated = 1,
        Installing = 2,
        Installed = 3,
    }

    public static class DisplayFeatureNames
    {
        public const string EdgeDimming = "EdgeDimming";
        public const string AdaptiveContrast = "AdaptiveContrast";
        public const string PowerEfficientColor = "PowerEfficientColor";
        public const string ContentAdaptiveBacklight = "ContentAdaptiveBacklight";
        /// <summary>
        /// Appended to a feature name to form a key, e.g. EdgeDimming plus this suffix gives
        /// "EdgeDimming.CurrentLevel".
        /// </summary>
        public const string CurrentLevelSuffix = ".CurrentLevel";
        public const string MaxLevelSuffix = ".MaxLevel";
    }
}
