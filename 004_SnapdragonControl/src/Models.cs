using SnapdragonControlUtilities;

namespace SnapdragonControl
{
    /// <summary>
    /// Central model container that initializes and manages all application models
    /// Provides global access to model instances through a shared instance
    /// </summary>
    public class Models
    {
        /// <summary>
        /// Model for managing game profiles and game-specific settings
        /// </summary>
        public GameModel GameModel;
        
        /// <summary>
        /// Model for managing application preferences and user settings
        /// </summary>
        public PreferencesModel PreferencesModel;
        
        /// <summary>
        /// Model for managing GPU settings and profiles
        /// </summary>
        public GPUSettingsModel GPUSettingsModel;
        
        /// <summary>
        /// Model for system information
        /// </summary>
        public SystemInfoModel SystemInfoModel;
        
        /// <summary>
        /// Model for Package Manager (QPM) API integration
        /// </summary>
        public PackageModel PackageModel;
        
        /// <summary>
        /// Model for game metadata
        /// </summary>
        public GameMetadataModel GameMetadataModel;
        
        /// <summary>
        /// Model for checking driver version information
        /// </summary>
        public DriverUpdateModel DriverUpdateModel;
        
        /// <summary>
        /// Model for checking NPU driver availability and updates
        /// </summary>
        public NPUDriverUpdateModel NPUDriverUpdateModel;
        
        /// <summary>
        /// Model for checking application updates
        /// </summary>
        public AppUpdateModel AppUpdateModel;
        
        /// <summary>
        /// Model for analytics and user action tracking
        /// </summary>
        public AnalyticsModel AnalyticsModel;
        
        /// <summary>
        /// Model for managing game settings optimization using EvviZa library
        /// </summary>
        public GameSettingsModel GameSettingsModel;

        public DisplaySettingsModel DisplaySettingsModel;
        
        /// <summary>
        /// Initializes all models and sets up their dependencies
        /// </summary>
        /// <param name="telemetryPath">Path for telemetry settings storage</param>
        /// <param name="driverDownloadFolderName">Name of the folder for driver downloads</param>
        /// <param name="uiComponentInitialize">Whether to initialize UI model components</param>
        public void Initialize(string telemetryPath, string driverDownloadFolderName, bool uiComponentInitialize = true)
        {
            // Initialize QPM client error logging to redirect to C# Logger
            QPMApiClient.ErrorLogger = (message) => 
            {
                // Set before any model is built, so errors from the QPM client during construction
                // already reach the logger.
                Logger.Get.Error(message);
            };

            // The order matters: PreferencesModel and GameModel must exist before
            // Core.Initialized, because the GPU settings handler reads preferences through
            // Models.Manager.
            GameMetadataModel = new GameMetadataModel();  // Initialize before other models
            PreferencesModel = new PreferencesModel();
            // Models built later are reached through Models.Manager inside event handlers, which
            // assumes this Initialize ran on the shared instance before those events fire.
            GPUSettingsModel = new GPUSettingsModel(uiComponentInitialize);
            // Subscribes after GPUSettingsModel, so its Core.Initialized handler runs later, since
            // multicast handlers run in subscription order.
            GameSettingsModel = new GameSettingsModel();  // Initialize EvviZa integration
            GameModel = new GameModel(uiComponentInitialize);
            SystemInfoModel = new SystemInfoModel(updateLocalSettings: true);
            PackageModel = new PackageModel();
            DriverUpdateModel = new DriverUpdateModel(driverDownloadFolderName, uiComponentInitialize);
            NPUDriverUpdateModel = new NPUDriverUpdateModel("SnapdragonDrivers", true);
            AppUpdateModel = new AppUpdateModel(uiComponentInitialize);
            AnalyticsModel = new AnalyticsModel(telemetryPath);
            DisplaySettingsModel = new DisplaySettingsModel();
        }

        /// <summary>
        /// Gets the shared instance of the Models container
        /// </summary>
        public static Models Manager
        {
            get
            {
                // Created eagerly with a static initializer; its fields stay null until Initialize
                // is called on it.
                return m_manager;
            }
        }

        public Models()
        {
        }

        /// <summary>
        /// Static instance holder for the shared instance
        /// </summary>
        private static Models m_manager = new Models();
    }
}
