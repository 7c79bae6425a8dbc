/*
 * Tracks NPU driver updates for the installed device and drives the full check, download and
 * install cycle, exposing display strings through INotifyPropertyChanged and status through public
 * fields and query methods. All work starts from the event handlers wired in the constructor. Core
 * initialization restores saved details, SystemInfoReady records the installed version, and
 * SystemInfoInitComplete or a view action starts a query through QPMApiClient. The query runs on a
 * worker task and returns through QueryQPMForAvailableNPUDriversComplete to
 * DriverCheckUpdateComplete on the main thread queue. An update click then chains download link,
 * download, unzip and an elevated installer run, each step raising a controller event that starts
 * the next. The nested NPUDriverDetails object holds the shared state, which is serialized to
 * preferences when the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.Storage;
using Newtonsoft.Json;
using CoreInterface;
using SnapdragonControlUtilities;
using static SnapdragonControlUtilities.QPMApiClient;

namespace SnapdragonControl
{
    /// <summary>
    /// Stores NPU driver update info.
    /// </summary>
    public class NPUDriverUpdateModel : INotifyPropertyChanged
    {
        #region member variables

        /// <summary>
        /// Stays DateTime.MinValue until the first check finishes; DriverCheckUpdateComplete then
        /// sets it to local time whether the check succeeded or failed.
        /// </summary>
        private DateTime m_lastChecked = DateTime.MinValue;
        /// <summary>
        /// These four display strings are written through their property setters, almost only by
        /// DriverCheckUpdateComplete on the main thread queue; an empty string means there is
        /// nothing to show.
        /// </summary>
        private string   m_currentReleaseVersion;
        private string   m_availableReleaseVersion;
        private string   m_currentReleaseDate;
        private string   m_availableReleaseDate;
        /// <summary>
        /// Holds the last URL returned by GetDownloadUrlAsync; a null or empty value makes the
        /// download step report failure instead of downloading.
        /// </summary>
        private string   m_driverDownloadURL = "";
        /// <summary>
        /// Temp folder computed in the constructor and created once the core initializes; every
        /// downloaded zip and its extraction folder live under it.
        /// </summary>
        private string   m_downloadLocation = "";
        private readonly string m_driverDownloadFolderName;

        /// <summary> Driver update check state for the model. </summary>
        public DriverDownloadStatus    DriverDownloadStatus;
        /// <summary>
        /// Both status values are plain fields, so assigning them raises no PropertyChanged; they
        /// are written from the main thread queue and from Task.Run workers, and IsUpdateInProgress
        /// and IsDriverDownloadSuccess read them.
        /// </summary>
        public DriverInstallStatus     DriverInstallStatus;

        // Stores information about NPU drivers
        private NPUDriverDetails       m_driverDetails = new NPUDriverDetails();

        // Flag to indicate if we want updates from early access drivers. Default to false.
        private bool                   m_checkEarlyReleaseDrivers;
        // Flag indicating if the check for update is user-initiated
        private bool m_isUpdateCheckUserInitiated;
        #endregion

        /// <summary>
        /// Composed as the driver type, a space and the version; the type part stays empty until
        /// GetCurrentDriverTypeAsync matches the installed version against a release channel.
        /// </summary>
        public string CurrentReleaseVersion 
        { 
            get 
            { 
                return m_currentReleaseVersion; 
            } 
            private set 
            { 
                m_currentReleaseVersion = value; 
                // The name passed here must match the property name exactly, or bindings listening
                // through PropertyChanged will not refresh.
                RaisePropertyChanged("CurrentReleaseVersion"); 
            } 
        }
        /// <summary>
        /// Empty unless the last check succeeded and found a newer release date; otherwise holds
        /// the channel label, version and, for non-production branches, the branch name.
        /// </summary>
        public string AvailableReleaseVersion 
        { 
            get 
            { 
                return m_availableReleaseVersion; 
            }
                
            private set 
            { 
                m_availableReleaseVersion = value; 
                RaisePropertyChanged("AvailableReleaseVersion"); 
            } 
        }
        public string CurrentReleaseDate 
        { 
            get 
            { 
                return m_currentReleaseDate;
            } 
            private set 
            { 
                m_currentReleaseDate = value; 
                RaisePropertyChanged("CurrentReleaseDate"); 
            } 
        }
        public string AvailableReleaseDate 
        { 
            get 
            { 
                return m_availableReleaseDate; 
            } 
            private set 
            { 
                m_availableReleaseDate = value; 
                RaisePropertyChanged("AvailableReleaseDate"); 
            } 
        }
        /// <summary>
        /// Set on every completed check, including failed and unsupported-chipset checks, so it
        /// shows when a result was last reported rather than when one last succeeded.
        /// </summary>
        public DateTime LastChecked 
        { 
            get 
            { 
                return m_lastChecked; 
            } 
            private set 
            { 
                m_lastChecked = value; 
                RaisePropertyChanged("LastChecked"); 
            } 
        }
        /// <summary>
        /// Reflects the flag set by DriverCheckUpdateComplete or restored from saved preferences;
        /// Reset clears it when the installed version matches the available one.
        /// </summary>
        public bool DriverUpdateAvailable 
        { 
            get 
            { 
                return m_driverDetails.NewDriverUpdateAvailable; 
            } 
        }
        /// <summary>
        /// True from the moment an update click sets Initiated until the download fails or the
        /// installer result comes back; a finished install leaves Installed, which no longer
        /// counts.
        /// </summary>
        public bool IsUpdateInProgress => 
            DriverDownloadStatus == DriverDownloadStatus.Initiated || 
            DriverDownloadStatus == DriverDownloadStatus.Downloading || 
            DriverInstallStatus == DriverInstallStatus.Initiated || 
            DriverInstallStatus == DriverInstallStatus.Installing ? true : false;
        /// <summary>
        /// Read-only outside the class; only the SettingChanged handler changes it after
        /// construction, and it decides whether the EarlyRelease channel is queried at all.
        /// </summary>
        public bool CheckEarlyReleaseDrivers 
        { 
            get 
            { 
                return m_checkEarlyReleaseDrivers; 
            } 
        }

        #region constructor / destructor

        /// <summary>
        /// Everything after the field setup happens in event handlers, so the model does nothing
        /// until those events fire. Pass updateLocalSettings as false to keep the handlers from
        /// writing ApplicationData local settings.
        /// </summary>
        public NPUDriverUpdateModel(string driverDownloadFolderName = "SnapdragonDrivers", bool updateLocalSettings = true)
        {
            // Retreive early release setting from user preferences. 
            string savedSetting = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.CheckEarlyReleaseNPUDriver);
            if (!String.IsNullOrEmpty(savedSetting))
            {
                // When the saved text is not a boolean string, TryParse stores false, so a corrupt
                // setting turns early-release checks off.
                bool.TryParse(savedSetting, out m_checkEarlyReleaseDrivers);
            }
            m_driverDownloadFolderName = driverDownloadFolderName;
            // With the default argument this resolves to a folder named SnapdragonDrivers under
            // the user's temp path; the folder itself is created later in the Initialized handler.
            m_downloadLocation = Path.Combine(Path.GetTempPath(), driverDownloadFolderName);

            // Start from empty strings so any binding that reads the properties before the first
            // check never sees null.
            CurrentReleaseVersion = "";
            CurrentReleaseDate = "";
            AvailableReleaseVersion = "";
            AvailableReleaseDate = "";

            // Determine SD engine core initialized successfully.
            Events.Core.Initialized += ((object o, EventArgs e) =>
            {
                // Create the temp download folder if it doesn't exist.
                if (!Directory.Exists(m_downloadLocation))
                {
                    // Created here rather than in the constructor body, so the folder only appears
                    // once the core has started.
                    Directory.CreateDirectory(m_downloadLocation);
                }
                // Read saved driver info file if possible
                string driverUpdateInfo = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.NPUDriverDetails);
                if (!String.IsNullOrEmpty(driverUpdateInfo))
                {
                    try
                    {
                        NPUDriverDetails savedState = JsonConvert.DeserializeObject<NPUDriverDetails>(driverUpdateInfo);

                        // Saved data is copied in only when its available-release date is later
                        // than the in-memory one. At startup the in-memory date is the DateTime
                        // default, so any saved record with a real date wins; if a check has
                        // already filled in a newer date, the stale saved record is ignored.
                        if (DateTime.Compare(m_driverDetails.AvailableDriverReleaseDate, savedState.AvailableDriverReleaseDate) < 0)
                        {
                            // Current available driver data is older than the saved data.
                            // Restore the downloaded data.
                            m_driverDetails.NewDriverUpdateAvailable = savedState.NewDriverUpdateAvailable;
                            m_driverDetails.AvailableDriverReleaseDate = savedState.AvailableDriverReleaseDate;
                            m_driverDetails.AvailableDriverVersion = savedState.AvailableDriverVersion;
                            m_driverDetails.AvailableDriverType = savedState.AvailableDriverType;
                            m_driverDetails.AvailableDriverBranch = savedState.AvailableDriverBranch;
                            m_driverDetails.DownloadedDriverVersion = savedState.DownloadedDriverVersion;
                            m_driverDetails.DownloadedFileName = savedState.DownloadedFileName;
                            // The QPM-format version is what GetLatestDriverDownloadLinkAsync
                            // sends to request a URL. Restoring DownloadedFileName and
                            // DownloadedDriverVersion lets an update click reuse a zip that is
                            // still on disk.
                            m_driverDetails.AvailableDriverVersionQPMFormat = savedState.AvailableDriverVersionQPMFormat;
                        }
                    }
                    catch (Exception err)
                    {
                        // A malformed saved value is only logged, and the model continues with
                        // whatever defaults it already holds.
                        Logger.Get.Error("Error reading NPU driver details from user preferences: {0}", err.Message);
                    }
                }
            });

            // Persists the serialized details at window close; JsonIgnore fields are left out, so
            // the installed version, type and date are rediscovered on every run.
            Events.View.WindowClosed += ((object sender, EventArgs e) =>
            {
                // Update saved file with State file
                UpdatePreferenceFile();
            });

            CoreBackendWrapper.CoreBackend.RaiseUIEvent += ((object o, UIEvent e) =>
            {
                // Other UI event types are ignored; only this one carries the installed driver's
                // version and date through GetDriverInfo.
                if (e.type == UIEventType.SystemInfoReady)
                {
                    // Update installed driver version/date info
                    IDictionary<string, string> driverInfo = CoreBackendWrapper.CoreBackend.GetDriverInfo();

                    foreach (KeyValuePair<string, string> item in driverInfo)
                    {
                        switch (item.Key)
                        {
                            case "NPUDriverDate":
                                // The date value arrives as text in YYYYMMDD form and is parsed by
                                // ParseCurrentDriverDate; a malformed value leaves the default
                                // date.
                                m_driverDetails.ParseCurrentDriverDate(item.Value);
                                break;
                            case "NPUDriverVersion":
                                m_driverDetails.CurrentDriverVersion = item.Value;
                                break;
                        }
                    }
                    // Update local settings for Android app
                    if (updateLocalSettings)
                    {
                        try
                        {
                            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
                            // CurrentDateString formats the date with the current culture's short
                            // date pattern, so the stored text depends on the machine's locale.
                            localSettings.Values["InstalledNPUDriverDate"] = m_driverDetails.CurrentDateString();
                            localSettings.Values["InstalledNPUDriverVersion"] = m_driverDetails.CurrentDriverVersion;
                            localSettings.Values["CheckEarlyReleaseNPUDriver"] = m_checkEarlyReleaseDrivers;
                        }
                        catch (Exception ex)
                        {
                            Logger.Get.Error("Error updating NPU driver settings structures: {0}", ex.Message);
                        }
                    }

                    // Compares version strings exactly. If the installed version equals the
                    // restored available version, which also happens when both are empty, Reset
                    // deletes any downloaded zip and clears the available-release data.
                    if (m_driverDetails.DriverIsCurrent())
                    {
                        Reset(); // warning this sets DriverStatus to None
                    }

                    // Raised after the installed details and any reset are in place, so listeners
                    // read up-to-date values.
                    Events.Controller.InstalledNPUDriverVersionAvailable?.Invoke(this, EventArgs.Empty);
                }
            });

            // Automatic checks pass false so they skip telemetry; the click and setting handlers
            // pass true.
            Events.Controller.SystemInfoInitComplete += ((object o, EventArgs args) =>
            {
                // Check for NPU Driver update
                GetLatestDriverRelease(false);
            });

            Events.Controller.QueryQPMForAvailableNPUDriversComplete += ((object o, Events.DriverInfoArgs e) =>
            {
                // On failure the previous available-release fields are kept, and
                // DriverCheckUpdateComplete blanks only the display strings and the update flag.
                if (e.IsSuccess)
                {
                    // Parse driver date and version
                    m_driverDetails.ParseAvailableDriverDate(e.DriverVersion, e.UniversalVersion);

                    // Parse driver type (production or early access)
                    Enum.TryParse<QPMApiClient.NPUDriverType>(e.DriverType, out m_driverDetails.AvailableDriverType);

                    // Parse driver branch (release name)
                    m_driverDetails.AvailableDriverBranch = e.DriverBranch;
                }
                // Store and reset the flag before UI notification, which triggers event handlers synchronously
                bool wasUserInitiated = m_isUpdateCheckUserInitiated;
                m_isUpdateCheckUserInitiated = false;
                //  Update the UI
                DriverCheckUpdateComplete(e.IsSuccess, e.ErrorMessage, e.ErrorType, wasUserInitiated);
            });

            // Raised from the worker task that ran the download, so this first part runs off the
            // main thread; only the dialog, event and install start below are queued.
            Events.Controller.LatestNPUDriverDownloadFromQPMComplete += ((object o, Events.DriverDownloadStatusArgs e) =>
            {
                // Record the status to allow this event to be monitored by the test engine
                if (e.IsDownloadComplete)
                {
                    // Records the version and path of the zip so a later update click can skip
                    // downloading through AvailableVersionIsDownloaded and File.Exists.
                    DriverDownloadStatus = DriverDownloadStatus.Downloaded;
                    m_driverDetails.DownloadedDriverVersion = e.Version;
                    m_driverDetails.DownloadedFileName = e.DownloadedFileName;
                }
                else
                {
                    DriverDownloadStatus = DriverDownloadStatus.None;
                }

                // UI events and dialogs are queued onto the main thread because this handler can
                // be raised from a background task.
                Globals.mainThreadQueue.TryEnqueue(() =>
                {
                    Events.Controller.NPUDriverDownloadComplete?.Invoke(this, new Events.DriverDownloadStatusArgs() { IsDownloadComplete = e.IsDownloadComplete });

                    if (!e.IsDownloadComplete)
                    {
                        Events.Controller.ShowMessageDialog?.Invoke(this, new Events.ShowMessageDialogArgs
                        {
                            Content = "Downloading NPU driver v" + m_driverDetails.AvailableDriverVersion + " failed.",
                        });
                    }
                    else
                    {
                        // Set before InstallDrivers so IsUpdateInProgress stays true in the gap
                        // before the installer process starts.
                        DriverInstallStatus = DriverInstallStatus.Initiated;
                        InstallDrivers();
                    }
                });
            });
            // Raised from InstallDriversAsync on a worker task; the status change and UI
            // notifications are queued onto the main thread.
            Events.Controller.LatestNPUDriverInstallComplete += ((object o, Events.DriverInstallStatusArgs e) =>
            {
                Globals.mainThreadQueue.TryEnqueue(() =>
                {
                    if (!e.IsInstallSuccess)
                    {
                        DriverInstallStatus = DriverInstallStatus.None;
                        Events.Controller.ShowMessageDialog?.Invoke(this, new Events.ShowMessageDialogArgs
                        {
                            Content = "Installation of NPU driver v" + m_driverDetails.AvailableDriverVersion + " failed.",
                        });
                    }
                    else
                    {
                        // Only Success state is recorded to allow for monitoring by the test engine
                        DriverInstallStatus = DriverInstallStatus.Installed;
                    }
                    // Forwards the original result arguments unchanged, so listeners receive the
                    // same IsInstallSuccess value the installer produced.
                    Events.Controller.NPUDriverInstallComplete?.Invoke(this, e);
                });
            });

            // Marks the next check result as user-initiated; the
            // QueryQPMForAvailableNPUDriversComplete handler reads and clears this flag.
            Events.View.NPUDriverCheckUpdateClicked += ((object o, EventArgs e) =>
            {
                m_isUpdateCheckUserInitiated = true;
                GetLatestDriverRelease(true); // send telemetry when it's user-initited
            });
            Events.View.NPUDriverUpdateClicked += ((object o, EventArgs e) =>
            {
                // All three must hold to skip downloading: the status says Downloaded, the zip
                // still exists on disk, and its recorded version equals the available version. If
                // any one fails, for example after the temp folder was cleaned, the zip is
                // downloaded again.
                if (DriverDownloadStatus == DriverDownloadStatus.Downloaded && 
                    File.Exists(m_driverDetails.DownloadedFileName) && 
                    m_driverDetails.AvailableVersionIsDownloaded())
                {
                    // No need to re-download
                    Events.Controller.NPUDriverDownloadComplete?.Invoke(this, new Events.DriverDownloadStatusArgs() { IsDownloadComplete = true });
                    DriverInstallStatus = DriverInstallStatus.Initiated;
                    InstallDrivers();
                }
                else
                {
                    // Download latest drivers first
                    DriverDownloadStatus = DriverDownloadStatus.Initiated;
                    // Runs the whole URL lookup and download on a worker task; its result comes
                    // back through LatestNPUDriverDownloadFromQPMComplete.
                    GetLatestDriverDownloadLink();
                }
            });         

            Events.View.SettingChanged += ((object o, Events.SettingArgs args) =>
            {
                if (args.Type == ComboSetting.SettingType.UserPreference)
                {
                    if (args.Name == Strings.INCLUDE_EARLY_RELEASE_NPU_DRIVER)
                    {
                        // Any value other than Strings.YES counts as turning early-release drivers
                        // off.
                        bool earlyReleaseSetting = (args.Value == Strings.YES) ? true : false;
                        // Only initiate update check if settings has changed
                        bool settingsHasChanged = (earlyReleaseSetting == m_checkEarlyReleaseDrivers) ? false : true;

                        if (settingsHasChanged)
                        {
                            // Save whether user wants NPU early release driver or not
                            m_checkEarlyReleaseDrivers = earlyReleaseSetting;
                            // Stored with bool.ToString, so the value is "True" or "False", which
                            // the constructor's bool.TryParse reads back.
                            Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.CheckEarlyReleaseNPUDriver, 
                                m_checkEarlyReleaseDrivers.ToString());
                            if (updateLocalSettings)
                            {
                                // Android app doesn't read the setting from the user preferences json file
                                // Read the early release setting from saved local settings
                                try
                                {
                                    ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
                                    localSettings.Values["CheckEarlyReleaseNPUDriver"] = m_checkEarlyReleaseDrivers;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Get.Error("Error updating NPU driver type in local settings: {0}", ex.Message);
                                }
                            }
                            // A changed channel choice triggers an immediate user-initiated check
                            // with telemetry, so the available-release display reflects the new
                            // set of channels.
                            m_isUpdateCheckUserInitiated = true;
                            GetLatestDriverRelease(true); // send telemetry when it's user-initited
                        }
                    }
                }
            });
        }
        #endregion

        #region interfaces

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying PropertyChanged to a local is not needed here because this code checks and
        /// invokes the field directly.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        /// <summary>Driver update check query duration to QPM</summary>
        public string CheckForUpdateQueryDurationString() => 
            string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}",
            m_driverDetails.CheckForUpdateQueryDuration.Hours,
            m_driverDetails.CheckForUpdateQueryDuration.Minutes,
            m_driverDetails.CheckForUpdateQueryDuration.Seconds,
            m_driverDetails.CheckForUpdateQueryDuration.Milliseconds);

        /// <summary>Returns the current available version of the driver.</summary>
        public string GetAvailableDriverVersion() => m_driverDetails.AvailableDriverVersion;

        /// <summary>Returns the installed version of the driver.</summary>
        public string GetInstalledDriverVersion() => m_driverDetails.CurrentDriverVersion;

        /// <summary>Resets the update status.</summary>
        private void Reset()
        {
            // Clears both status fields, then NPUDriverDetails.Reset deletes the downloaded zip
            // and clears available and download data; the installed version, type and date are
            // kept.
            DriverDownloadStatus = DriverDownloadStatus.None;
            DriverInstallStatus = DriverInstallStatus.None;
            m_driverDetails.Reset();
        }

        /// <summary> Updates the Preferences File </summary>
        private void UpdatePreferenceFile()
        {
            // JsonIgnore fields are left out, and the Initialized handler restores only part of
            // the rest, so durations and size do not survive a restart.
            string json = JsonConvert.SerializeObject(m_driverDetails);
            Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.NPUDriverDetails, json);
        }

        /// <summary> Generic call after checking for CDI updates </summary>
        private void DriverCheckUpdateComplete(bool isSuccess, string errorMessage = "", string errorType = "", bool isUserInitiated = false)
        {
            // The whole update runs on the main thread queue because it sets bound properties;
            // callers on worker threads return before it runs.
            Globals.mainThreadQueue.TryEnqueue(() =>
            {
                // An unknown type gives a leading space: with an empty type and version 1.2 the
                // string is " 1.2".
                CurrentReleaseVersion = m_driverDetails.CurrentDriverType + " " + m_driverDetails.CurrentDriverVersion;
                CurrentReleaseDate = m_driverDetails.CurrentDateString();

                Events.UpdateCheckErrorType parsedErrorType = Events.UpdateCheckErrorType.None;

                if (!isSuccess)
                {
                    AvailableReleaseVersion = "";
                    AvailableReleaseDate = "";
                    m_driverDetails.NewDriverUpdateAvailable = false;
                    // If errorType does not name a member of UpdateCheckErrorType, TryParse leaves
                    // the enum's default value.
                    Enum.TryParse(errorType, out parsedErrorType);
                }
                else
                {
                    // Decides by release date, not by version: any available date later than the
                    // installed date counts as an update. If the installed date failed to parse it
                    // stays at the default, so every dated release counts as newer.
                    if (m_driverDetails.IsUpdateAvailable())
                    {
                        string driverType = m_driverDetails.AvailableDriverType == QPMApiClient.NPUDriverType.EarlyRelease ? 
                            Strings.EARLY_RELEASE_DRIVER : Strings.PRODUCTION_READY_DRIVER;

                        // Hide branch name for production releases; show it only for early release channels
                        string branchSuffix = m_driverDetails.AvailableDriverBranch.ToLower() == "production" ? "" : $" {m_driverDetails.AvailableDriverBranch}";
                        // For example, an early-release driver of version 2.0 on branch beta shows
                        // as the early-release label followed by "2.0 beta". A branch of
                        // "Production" in any letter case adds no suffix.
                        AvailableReleaseVersion = driverType + " " + m_driverDetails.AvailableDriverVersion + branchSuffix;

                        AvailableReleaseDate = m_driverDetails.AvailableDateString();
                        m_driverDetails.NewDriverUpdateAvailable = true;

                        // Check if same version as downloaded version
                        if (m_driverDetails.AvailableVersionIsDownloaded())
                        {
                            // Restoring Downloaded here lets the next update click install the zip
                            // already on disk instead of downloading it again.
                            DriverDownloadStatus = DriverDownloadStatus.Downloaded;
                        }
                        else
                        {
                            DriverDownloadStatus = DriverDownloadStatus.None;
                        }
                    }
                    else
                    {
                        AvailableReleaseVersion = "";
                        AvailableReleaseDate = "";
                        m_driverDetails.NewDriverUpdateAvailable = false;
                    }
                }
                // Uses local time; set just before the completion event so listeners see the new
                // timestamp.
                LastChecked = DateTime.Now;
                Events.Controller.NPUDriverCheckUpdateComplete?.Invoke(this, new Events.UpdateDriverArgs
                {
                    IsNewDriverAvailable = m_driverDetails.NewDriverUpdateAvailable,
                    IsSuccess = isSuccess,
                    ErrorMessage = errorMessage,
                    ErrorType = parsedErrorType,
                    IsUserInitiated = isUserInitiated
                });
            });
        }

        /// <summary>
        /// Only devices whose chipset equals Globals.SC_CHIPSET_SC8380_24_XP query QPM. Any other
        /// chipset clears the available and downloaded data and reports a successful check with no
        /// update.
        /// </summary>
        private void GetLatestDriverRelease(bool sendTelemetry = true)
        {
            // Check if NPU driver update (CDILite) is supported on this device
            if (Models.Manager.SystemInfoModel.SnapdragonChipset != Globals.SC_CHIPSET_SC8380_24_XP)
            {
                Logger.Get.Info("NPU driver update check is not supported on this device. Skipping QPM query.");
                // Clear update status and return
                m_driverDetails.NewDriverUpdateAvailable = false;
                m_driverDetails.AvailableDriverReleaseDate = default;
                m_driverDetails.AvailableDriverVersion = "";
                m_driverDetails.DownloadedDriverVersion = "";
                m_driverDetails.DownloadedFileName = "";
                m_driverDetails.AvailableDriverVersionQPMFormat = "";
                // Reported as success with no update. The available date is now the default, and
                // IsUpdateAvailable compares the installed date against it, so it returns false
                // here.
                DriverCheckUpdateComplete(true, "", "", m_isUpdateCheckUserInitiated);
                // Cleared after the call because the current value has already been passed as an
                // argument.
                m_isUpdateCheckUserInitiated = false;
                return;
            }
            
            // Runs the network queries off the calling thread; the result returns through
            // QueryQPMForAvailableNPUDriversComplete rather than this method.
            Task.Run(async () => await GetLatestDriverReleaseAsync(sendTelemetry));
        }

        /// <summary>
        /// Queries each enabled channel in turn and keeps the release whose parsed date is latest,
        /// adding up query time. It then fills in the installed driver's channel and raises one
        /// completion event for the whole check.
        /// </summary>
        private async Task GetLatestDriverReleaseAsync(bool sendTelemetry = true)
        {
            // Collect the driver info for all release channels and choose the one with later release date
            Events.DriverInfoArgs driverInfo = new Events.DriverInfoArgs { IsSuccess = false };
            // Production is always queried first, so it is the one kept when two channels parse to
            // the same date.
            List<QPMApiClient.NPUDriverType> driverTypes = new List<QPMApiClient.NPUDriverType> { QPMApiClient.NPUDriverType.Production };
            if (m_checkEarlyReleaseDrivers)
            {
                driverTypes.Add(QPMApiClient.NPUDriverType.EarlyRelease);
            }
            DateTime newestReleaseDate = DateTime.MinValue;
            TimeSpan totalDuration = TimeSpan.Zero;
            
            // Determine which X1 chipset we're on
            string branchName = QPMApiClient.GetNPUDriverBranchName();
            foreach (var driverType in driverTypes)
            {
                string productId = QPMApiClient.GetNPUDriverProductId(driverType);
                bool useNewApi = QPMApiClient.ShouldUseAuthAPIForNPUDriver(driverType);

                (bool getLatestUniversalDriverSuccess, string driverDate, string universalVersion, string driverVersion, string availableBranch, TimeSpan duration, string errorMessage, string errorType) =
                    await QPMApiClient.GetLatestUniversalDriverReleaseAsync(productId, branchName, useNewApi, Models.Manager.SystemInfoModel.SnapdragonChipset);
                // Durations are summed across channels, so the reported query time covers every
                // request, including failed ones.
                totalDuration += duration;
                if (getLatestUniversalDriverSuccess)
                {
                    Logger.Get.Info($"Successfully got latest release info for {driverType} NPU driver. Branch: {availableBranch}; " +
                        $"Date: {driverDate}; Version: {driverVersion}");
                    // Check if this is the latest release
                    (DateTime parsedDate, string parsedStr) = QPMApiClient.ParseDriverVersionStr(driverVersion);
                    // The comparison is strictly greater than. With Production at an earlier date
                    // and EarlyRelease later, EarlyRelease replaces Production; with equal dates
                    // Production stays.
                    if (parsedDate > newestReleaseDate)
                    {
                        newestReleaseDate = parsedDate;
                        driverInfo.DriverDate = driverDate;
                        driverInfo.DriverVersion = driverVersion;
                        driverInfo.UniversalVersion = universalVersion;
                        driverInfo.DriverType = driverType.ToString();
                        driverInfo.DriverBranch = availableBranch;
                    }
                    // One successful channel makes the whole check a success and wipes any error
                    // recorded from an earlier channel.
                    driverInfo.IsSuccess = true;
                    driverInfo.ErrorMessage = string.Empty; // Clear error message on success
                    driverInfo.ErrorType = string.Empty;    // Clear error type on success
                }
                else
                {
                    Logger.Get.Error($"Unable to get {driverType} NPU driver info from QPM.");
                    // Keeps only the first error and only while no channel has succeeded, so a
                    // later failure never overwrites an earlier error or a success.
                    if (!driverInfo.IsSuccess && string.IsNullOrEmpty(driverInfo.ErrorMessage))
                    {
                        driverInfo.ErrorMessage = errorMessage;
                        driverInfo.ErrorType = errorType;
                    }
                }
            }

            // Stored before the completion event so CheckForUpdateQueryDurationString reflects
            // this check.
            m_driverDetails.CheckForUpdateQueryDuration = totalDuration;

            // Determine which release channel the installed driver version belongs to (only needs to run once)
            await GetCurrentDriverTypeAsync();

            // Raised from the worker task; the handler parses the chosen release into the shared
            // details and then queues the UI update.
            Events.Controller.QueryQPMForAvailableNPUDriversComplete?.Invoke(this, driverInfo);
        }

        private async Task GetCurrentDriverTypeAsync()
        {
            // Runs only while the type is unknown and an installed version has been reported;
            // because CurrentDriverType is not persisted, this lookup repeats once per app run.
            if (String.IsNullOrEmpty(m_driverDetails.CurrentDriverType) && !String.IsNullOrEmpty(m_driverDetails.CurrentDriverVersion))
            {
                foreach (var driverType in Enum.GetValues(typeof(QPMApiClient.NPUDriverType)))
                {
                    string productId = QPMApiClient.GetNPUDriverProductId((QPMApiClient.NPUDriverType)driverType);
                    bool isInstalled = await QPMApiClient.FindInstalledDriverVersion(m_driverDetails.CurrentDriverVersion, productId, Models.Manager.SystemInfoModel.SnapdragonChipset);
                    if (isInstalled)
                    {
                        // The first channel in enum order that recognizes the installed version
                        // decides the type; any channel other than EarlyRelease is labelled
                        // production-ready.
                        m_driverDetails.CurrentDriverType = (QPMApiClient.NPUDriverType)driverType == QPMApiClient.NPUDriverType.EarlyRelease ? 
                            Strings.EARLY_RELEASE_DRIVER : Strings.PRODUCTION_READY_DRIVER;
                        Logger.Get.Info($"Installed NPU driver version {m_driverDetails.CurrentDriverVersion} identified as {m_driverDetails.CurrentDriverType}.");
                        return;
                    }
                }
                // If no channel recognizes the version the type stays empty, so
                // CurrentReleaseVersion shows just a leading space and the version.
                Logger.Get.Warning("Unable to determine the NPU driver type for installed version " + m_driverDetails.CurrentDriverVersion + ".");
            }
        }

        private void GetLatestDriverDownloadLink()
        {
            Task.Run(async () => await GetLatestDriverDownloadLinkAsync());
        }

        /// <summary>
        /// Uses the channel and QPM-format version of the last chosen release, so it depends on a
        /// completed check or restored preferences having set them.
        /// </summary>
        private async Task GetLatestDriverDownloadLinkAsync()
        {
            string productId = QPMApiClient.GetNPUDriverProductId(m_driverDetails.AvailableDriverType);
            bool setUseNewApi = QPMApiClient.ShouldUseAuthAPIForNPUDriver(m_driverDetails.AvailableDriverType);

            // The QPM-format version, not the display version, identifies the package when
            // requesting the URL.
            string downloadUrl = await QPMApiClient.GetDownloadUrlAsync(productId, m_driverDetails.AvailableDriverVersionQPMFormat, setUseNewApi);
            m_driverDownloadURL = downloadUrl;
            if (!String.IsNullOrEmpty(m_driverDownloadURL))
            {
                Logger.Get.Info($"Successfully got the {m_driverDetails.AvailableDriverType} NPU driver download URL.");
                await DownloadLatestDriversAsync(m_driverDownloadURL);
            }
            else
            {
                Logger.Get.Error($"Unable to get the {m_driverDetails.AvailableDriverType} NPU driver download URL from QPM.");
                // Raises the same event as a finished download, with IsDownloadComplete false, so
                // one handler covers both failures.
                Events.Controller.LatestNPUDriverDownloadFromQPMComplete?.Invoke(this, new Events.DriverDownloadStatusArgs { IsDownloadComplete = false });
            }
        }

        /// <summary>
        /// Saves the package under m_downloadLocation as Hexagon-NPU-Driver- plus the available
        /// version plus .zip, then reports the outcome through
        /// LatestNPUDriverDownloadFromQPMComplete.
        /// </summary>
        private async Task DownloadLatestDriversAsync(string url)
        {
            Events.DriverDownloadStatusArgs downloadStatus = new Events.DriverDownloadStatusArgs { IsDownloadComplete = false };

            // Set here on the worker thread so IsUpdateInProgress stays true while the transfer
            // runs.
            DriverDownloadStatus = DriverDownloadStatus.Downloading;

            // Use short path to work with the legacy X1 NPU installer
            var (success, downloadedFileName, downloadSizeBytes, elapsedTime) =
                await QPMApiClient.DownloadPackageAsync(url, m_downloadLocation, "Hexagon-NPU-Driver-" + m_driverDetails.AvailableDriverVersion + ".zip");

            if (success)
            {
                // Only on success are the version, path and size recorded; on failure the event
                // carries only IsDownloadComplete false.
                downloadStatus.IsDownloadComplete = true;
                downloadStatus.Version = m_driverDetails.AvailableDriverVersion;
                downloadStatus.DownloadedFileName = downloadedFileName;
                m_driverDetails.DownloadedDriverSizeInBytes = downloadSizeBytes;
            }
            // Recorded even when the download failed, so DriverDownloadDurationString can describe
            // a failed attempt.
            m_driverDetails.DriverDownloadDuration = elapsedTime;
            Events.Controller.LatestNPUDriverDownloadFromQPMComplete?.Invoke(this, downloadStatus);
        }

        private void InstallDrivers()
        {
            Task.Run(async () => await InstallDriversAsync());
        }
        /// <summary>
        /// Unzips the downloaded package into a sibling folder, runs the first .exe found with
        /// /install elevated, removes the folder, and reports the result through
        /// LatestNPUDriverInstallComplete. A failed install also deletes the zip.
        /// </summary>
        private async Task InstallDriversAsync()
        {
            var status = new Events.DriverInstallStatusArgs { IsInstallSuccess = false};
            // For a zip at Temp\SnapdragonDrivers\Hexagon-NPU-Driver-1.0.zip the files are
            // extracted to Temp\SnapdragonDrivers\Hexagon-NPU-Driver-1.0.
            string driverInstallerName = Path.GetFileNameWithoutExtension(m_driverDetails.DownloadedFileName);
            string extractDestPath = Path.Combine(
                Path.GetDirectoryName(m_driverDetails.DownloadedFileName), 
                driverInstallerName);
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                if (Directory.Exists(extractDestPath))
                {
                    // Removing an old extraction first keeps files from an earlier package out of
                    // the executable search below.
                    Directory.Delete(extractDestPath, true);
                }
                Directory.CreateDirectory(extractDestPath);
                System.IO.Compression.ZipFile.ExtractToDirectory(m_driverDetails.DownloadedFileName, extractDestPath, true);
            }
            catch (Exception err)
            {
                Logger.Get.Error("Error unzipping the NPU driver installer: {0}", err.Message);
                // A zip that cannot be extracted is deleted, so the next update click downloads it
                // again.
                m_driverDetails.DeleteDownloadedFile();

                if (Directory.Exists(extractDestPath))
                {
                    Directory.Delete(extractDestPath, true);
                }
                // Reports failure without changing DriverDownloadStatus; the install handler
                // resets DriverInstallStatus when the event arrives.
                Events.Controller.LatestNPUDriverInstallComplete?.Invoke(this, status);
                return;
            }

            try
            {
                // Searches subfolders as well, and takes the first match in whatever order
                // GetFiles returns. If no .exe is found, indexing the empty array throws and the
                // catch below logs it.
                string[] filePaths = Directory.GetFiles(extractDestPath, "*.exe", SearchOption.AllDirectories);
                // GetFiles returns paths that already include extractDestPath, and Path.Combine
                // returns the second argument when it is rooted, so appPath is usually that path
                // unchanged.
                string appPath = Path.Combine(extractDestPath, filePaths[0]);

                var startInfo = new ProcessStartInfo
                {
                    WorkingDirectory = Path.GetDirectoryName(appPath),
                    FileName = appPath,
                    Arguments = " /install",
                    UseShellExecute = true, // the verb is only honoured through the shell
                    Verb = "runas", //must be the run as admin
                };

                // Starting through the shell with the runas verb shows the elevation prompt; an
                // exception from starting or waiting, such as a declined prompt, ends in the catch
                // with the install marked failed.
                using (var installProcess = Process.Start(startInfo))
                {
                    DriverInstallStatus = DriverInstallStatus.Installing;

                    await installProcess.WaitForExitAsync();
                    // Only exit code 0 counts as success; any other code is logged and treated as
                    // failure.
                    if (installProcess.ExitCode == 0)
                    {
                        status.IsInstallSuccess = true;
                        Logger.Get.Info("NPU driver v" + m_driverDetails.AvailableDriverVersion + " installation successful.");
                    }
                    else
                    {
                        Logger.Get.Error($"NPU driver v{m_driverDetails.AvailableDriverVersion} installation failed with error code {installProcess.ExitCode}");
                    }
                }
            }
            catch (Exception err)
            {
                Logger.Get.Error("NPU driver installation failed: {0}", err.Message);
            }
            sw.Stop();
            // Measured from just before extraction, so the recorded duration includes unzipping
            // and the time the elevation prompt was open.
            m_driverDetails.DriverInstallDuration = sw.Elapsed;

            try
            {
                // The extraction folder is removed whatever the outcome; a failed delete is only
                // logged.
                if (Directory.Exists(extractDestPath))
                {
                    Directory.Delete(extractDestPath, true);
                }
            }
            catch (Exception)
            {
                Logger.Get.Warning($"Deleting directory '{extractDestPath}' failed.");
            }

            // A failed install deletes the zip and clears the download record, so the next click
            // downloads again; a successful install keeps the zip until Reset runs once the new
            // version is detected.
            if (!status.IsInstallSuccess)
            {
                Logger.Get.Info("NPU driver installation failed. Cleaning up downloaded installer '" + m_driverDetails.DownloadedFileName + "'.");
                m_driverDetails.DeleteDownloadedFile();
                m_driverDetails.DownloadedDriverVersion = "";
                DriverDownloadStatus = DriverDownloadStatus.None;
            }
            Events.Controller.LatestNPUDriverInstallComplete?.Invoke(this, status);
        }

        /// <summary>
        /// Shared state behind the model: installed-driver facts, which are not serialized, plus
        /// the available release, the downloaded package and timing data, which go into the saved
        /// preferences.
        /// </summary>
        private class NPUDriverDetails
        {
            /// <summary>
            /// Installed-driver fields are marked JsonIgnore because they are read from the system
            /// on each run, not from saved preferences.
            /// </summary>
            [JsonIgnore]
            public string CurrentDriverVersion = "";
            [JsonIgnore]
            public string CurrentDriverType = "";
            public bool   NewDriverUpdateAvailable;
            
            public string AvailableDriverVersion = "";
            public string AvailableDriverBranch = "";
            public string AvailableDriverVersionQPMFormat = "";
            public NPUDriverType AvailableDriverType;
            public DateTime AvailableDriverReleaseDate;
            public TimeSpan CheckForUpdateQueryDuration;

            public string DownloadedDriverVersion = "";
            public string DownloadedFileName = "";
            public long   DownloadedDriverSizeInBytes = 0;

            public TimeSpan DriverDownloadDuration = TimeSpan.Zero;
            public TimeSpan DriverInstallDuration = TimeSpan.Zero;

            [JsonIgnore]
            public DateTime CurrentDriverReleaseDate;

            /// <summary>
            /// DeleteDownloadedFile runs first because it needs DownloadedFileName;
            /// AvailableDriverType and the installed-driver fields keep their values.
            /// </summary>
            public void Reset()
            {
                DeleteDownloadedFile();
                NewDriverUpdateAvailable = false;
                DownloadedDriverVersion = "";
                AvailableDriverReleaseDate = new DateTime();
                AvailableDriverVersion = "";
                AvailableDriverBranch = "";
                AvailableDriverVersionQPMFormat = "";
                CheckForUpdateQueryDuration = TimeSpan.Zero;
                DriverDownloadDuration = TimeSpan.Zero;
                DriverInstallDuration = TimeSpan.Zero;
                DownloadedDriverSizeInBytes = 0;
            }
            /// <summary>
            /// Clears DownloadedFileName even when deleting the file fails, so the model stops
            /// pointing at that file.
            /// </summary>
            public void DeleteDownloadedFile()
            {
                if (!String.IsNullOrEmpty(DownloadedFileName))
                {
                    try
                    {
                        if (File.Exists(DownloadedFileName))
                        {
                            File.Delete(DownloadedFileName);
                        }
                    }
                    catch (Exception)
                    {
                        Logger.Get.Warning($"Deleting file '{DownloadedFileName}' failed.");
                    }
                }
                DownloadedFileName = "";
            }

            /// <summary>
            /// Exact string comparison, so two empty strings count as current and trigger Reset in
            /// the SystemInfoReady handler.
            /// </summary>
            public bool DriverIsCurrent()
            {
                return CurrentDriverVersion == AvailableDriverVersion ? true : false;
            }
            /// <summary>
            /// Also true when both are empty, which is why the update-click handler also checks the
            /// status and whether the file exists.
            /// </summary>
            public bool AvailableVersionIsDownloaded()
            {
                return AvailableDriverVersion == DownloadedDriverVersion ? true : false;
            }
            /// <summary>
            /// True only when the available date is strictly later than the installed date; two
            /// equal dates mean no update.
            /// </summary>
            public bool IsUpdateAvailable()
            {
                return DateTime.Compare(CurrentDriverReleaseDate, AvailableDriverReleaseDate) < 0 ? true : false;
            }
            public void ParseCurrentDriverDate(string date)
            {
                DateTime parsedPackageDate = new DateTime();
                if (date.Length > 0)
                {
                    // Driver date in YYYYMMDD
                    try 
                    { 
                        // Expects at least 8 characters as four-digit year, two-digit month and
                        // two-digit day. A shorter string or an impossible date throws and is
                        // caught, leaving the default date.
                        int year = int.Parse(date.Substring(0, 4));
                        int month = int.Parse(date.Substring(4, 2));
                        int day = int.Parse(date.Substring(6, 2));

                        parsedPackageDate = new DateTime(year, month, day);
                    }
                    catch(Exception err)
                    {
                        Logger.Get.Error("Current NPU driver date parsing error ({0}): {1}", date, err.Message);
                    }
                }
                // Assigned on every call, so a bad or empty input overwrites any earlier parsed
                // date with the DateTime default.
                CurrentDriverReleaseDate = parsedPackageDate;
            }

            /// <summary>
            /// The date argument is the full driver version string; ParseDriverVersionStr splits it
            /// into a release date and the display version. universalVersion is kept as the
            /// QPM-format version used to request the download URL.
            /// </summary>
            public void ParseAvailableDriverDate(string date, string universalVersion)
            {
                (DateTime parsedPackageDate, string parsedPackageVersion) = QPMApiClient.ParseDriverVersionStr(date);
                AvailableDriverReleaseDate = parsedPackageDate;
                AvailableDriverVersionQPMFormat = universalVersion;
                AvailableDriverVersion = parsedPackageVersion;
            }

            /// <summary>
            /// Uses the current culture's short date pattern, so the displayed and stored text
            /// differ by locale.
            /// </summary>
            public string CurrentDateString()
            {
                return CurrentDriverReleaseDate.ToShortDateString();
            }
            public string AvailableDateString()
            {
                return AvailableDriverReleaseDate.ToShortDateString();
            }
        }

        /// <summary>Driver download duration in hh:mm:ss:ms</summary>
        public string DriverDownloadDurationString() => 
            string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}",
            m_driverDetails.DriverDownloadDuration.Hours,
            m_driverDetails.DriverDownloadDuration.Minutes,
            m_driverDetails.DriverDownloadDuration.Seconds,
            m_driverDetails.DriverDownloadDuration.Milliseconds);

        /// <summary>Driver installation duration in hh:mm:ss:ms.</summary>
        public string DriverInstallDurationString() => 
            string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}",
            m_driverDetails.DriverInstallDuration.Hours,
            m_driverDetails.DriverInstallDuration.Minutes,
            m_driverDetails.DriverInstallDuration.Seconds,
            m_driverDetails.DriverInstallDuration.Milliseconds);

        /// <summary>Driver download size in KB.</summary>
        public string DownloadedDriverSizeString() => (m_driverDetails.DownloadedDriverSizeInBytes / 1024.0).ToString("F2") + " KB";

        /// <summary>
        /// True only while the status is Downloaded; after a download is installed the status stays
        /// Downloaded until Reset or a failed install changes it.
        /// </summary>
        public bool   IsDriverDownloadSuccess() => DriverDownloadStatus == DriverDownloadStatus.Downloaded ? true : false;

        /// <summary>
        /// Compares dates live each call, so it can differ from DriverUpdateAvailable, which only
        /// changes when a check completes, Reset runs or saved details are restored.
        /// </summary>
        public bool   IsDriverUpdateAvailable() => m_driverDetails.IsUpdateAvailable();

        public string GetInstalledDriverDateString() => m_driverDetails.CurrentDateString();
    }
}
