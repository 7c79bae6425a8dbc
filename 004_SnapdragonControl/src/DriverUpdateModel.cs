/*
 * Tracks the installed GPU driver against the newest release reported through QPMApiClient, and
 * drives the check, download, confirm, install and restart cycle, exposing the results as bindable
 * strings. The constructor only wires event handlers. SystemInfoReady fills in the installed
 * driver, and SystemInfoInitComplete or a user click starts a check on the thread pool. The check
 * reports back through QueryQPMForAvailableDriversComplete, and DriverCheckUpdateComplete then
 * updates the properties on the main thread. An Update click downloads the package, asks the user,
 * runs the installer, saves state and restarts the app. All of these paths read and write the
 * single m_driverDetails instance, which is saved as JSON in the user preferences when the window
 * closes and before a restart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using SnapdragonControlUtilities;

namespace SnapdragonControl
{

    /// <summary>
    /// View model whose five public properties raise PropertyChanged from their private setters.
    /// DriverDownloadStatus and DriverInstallStatus are plain fields, so changes to them notify
    /// nobody; the UI learns of them only through the Events.Controller events raised here.
    /// </summary>
    public class DriverUpdateModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string m_currentReleaseVersion;
        /// <summary>
        /// Shows the installed driver as the type label, a space, then the version, built in
        /// DriverCheckUpdateComplete. The type part stays empty until GetCurrentDriverTypeAsync
        /// identifies it.
        /// </summary>
        public string CurrentReleaseVersion
        {
            get => m_currentReleaseVersion;
            // The setter raises PropertyChanged on every assignment, even when the value has not
            // changed. The same holds for the other setters.
            private set
            {
                m_currentReleaseVersion = value;
                RaisePropertyChanged("CurrentReleaseVersion");
            }
        }

        private string m_availableReleaseVersion;
        /// <summary>
        /// Built only when an update is found, as the type label plus the version plus a branch
        /// suffix for any branch other than "production". It is reset to "" on failure or when
        /// there is no update.
        /// </summary>
        public string AvailableReleaseVersion
        {
            get => m_availableReleaseVersion;
            private set
            {
                m_availableReleaseVersion = value;
                RaisePropertyChanged("AvailableReleaseVersion");
            }
        }

        private string m_currentReleaseDate;
        /// <summary>
        /// Holds CurrentDateString(), a short date in the current culture.
        /// </summary>
        public string CurrentReleaseDate
        {
            get => m_currentReleaseDate;
            private set
            {
                m_currentReleaseDate = value;
                RaisePropertyChanged("CurrentReleaseDate");
            }
        }

        private string m_availableReleaseDate;
        /// <summary>
        /// Empty unless the last check found an update, in which case it holds
        /// AvailableDateString().
        /// </summary>
        public string AvailableReleaseDate
        {
            get => m_availableReleaseDate;
            private set
            {
                m_availableReleaseDate = value;
                RaisePropertyChanged("AvailableReleaseDate");
            }
        }

        /// <summary>
        /// Stays at DateTime.MinValue until the first check completes. After that it holds local
        /// DateTime.Now, set on success and on failure alike.
        /// </summary>
        private DateTime m_lastChecked = DateTime.MinValue;
        public DateTime LastChecked
        {
            get => m_lastChecked;
            private set
            {
                m_lastChecked = value;
                RaisePropertyChanged("LastChecked");
            }
        }

        /// <summary>
        /// Holds the last URL returned by GetDownloadUrlAsync. It is read only inside
        /// GetLatestDriverDownloadLinkAsync.
        /// </summary>
        private string m_driverDownloadURL = "";
        /// <summary>
        /// Set to the temp path joined with the folder name. The folder itself is created only once
        /// Events.Core.Initialized fires.
        /// </summary>
        private string m_downloadLocation = "";
        /// <summary>
        /// Written both from thread-pool continuations (download, install) and from main-thread
        /// handlers, with no locking. IsUpdateInProgress reads these two fields.
        /// </summary>
        public DriverDownloadStatus DriverDownloadStatus;
        public DriverInstallStatus DriverInstallStatus;

        // Everything we need to know about the driver including dates, paths etc.
        private DriverDetails m_driverDetails = new DriverDetails();
        /// <summary>
        /// The download location is derived from this name in the constructor, so a test can pass
        /// its own name to keep its files apart from the normal download folder.
        /// </summary>
        private readonly string m_driverDownloadFolderName;

        // Early release driver option
        private bool m_checkEarlyReleaseDrivers = false;

        // task management
        private bool m_isUpdateCheckUserInitiated = false;

        /// <summary>
        /// Reads the early-release preference and registers every handler. The handlers are never
        /// removed, so each instance keeps reacting for the rest of the process. When
        /// updateLocalSettings is false, the writes to Windows.Storage LocalSettings are skipped.
        /// </summary>
        public DriverUpdateModel(string driverDownloadFolderName = "SnapdragonDrivers", bool updateLocalSettings = true)
        {
            // Get the new early release driver setting from the preferences file
            string checkEarlyReleaseSetting = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.CheckEarlyReleaseGPUDriver);
            // A missing or empty setting leaves the flag false. bool.TryParse accepts
            // "True"/"true" and sets the flag false for any other text, such as "1".
            if (!string.IsNullOrEmpty(checkEarlyReleaseSetting))
            {
                bool.TryParse(checkEarlyReleaseSetting, out m_checkEarlyReleaseDrivers);
            }

            // Set the driver download folder name to the provided name (used in testing to prevent collision with production drivers)
            m_driverDownloadFolderName = driverDownloadFolderName;
            // The default folder name resolves to a subfolder of the user's temp directory.
            m_downloadLocation = Path.Combine(Path.GetTempPath(), driverDownloadFolderName);

            // These assignments go through the setters, so the bindings start from empty strings
            // rather than null.
            CurrentReleaseVersion = "";
            CurrentReleaseDate = "";
            AvailableReleaseVersion = "";
            AvailableReleaseDate = "";

            // Create the download location folder if it doesn't exist
            Events.Core.Initialized += (object o, EventArgs e) =>
            {
                // Runs on Core initialization, so the download folder exists before any download
                // writes into it.
                if (!Directory.Exists(m_downloadLocation))
                {
                    {
                        Directory.CreateDirectory(m_downloadLocation);
                    }
                }

                // Get the driver details we stored in user preferences
                string driverPreference = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.DriverDetails);
                // Restores the persisted details. The installed-driver fields are [JsonIgnore], so
                // they are absent from the JSON and keep the values gathered at run time.
                if (!string.IsNullOrEmpty(driverPreference))
                {
                    try
                    {
                        // In-memory AvailableDriverReleaseDate starts at DateTime.MinValue. Any
                        // stored non-default date is therefore later and gets copied, but a stored
                        // default date copies nothing.
                        DriverDetails driverInfo = JsonConvert.DeserializeObject<DriverDetails>(driverPreference);

                        // Don't overwrite any newer driver update's info we may have gotten from the backend.
                        //
                        if (DateTime.Compare(m_driverDetails.AvailableDriverReleaseDate, driverInfo.AvailableDriverReleaseDate) < 0)
                        {
                            // Only these fields are copied. The telemetry durations and the
                            // downloaded size are not restored from preferences.
                            m_driverDetails.NewDriverUpdateAvailable = driverInfo.NewDriverUpdateAvailable;
                            m_driverDetails.AvailableDriverReleaseDate = driverInfo.AvailableDriverReleaseDate;
                            m_driverDetails.AvailableDriverVersion = driverInfo.AvailableDriverVersion;
                            m_driverDetails.AvailableDriverType = driverInfo.AvailableDriverType;
                            m_driverDetails.AvailableDriverBranch = driverInfo.AvailableDriverBranch;
                            m_driverDetails.DownloadedDriverVersion = driverInfo.DownloadedDriverVersion;
                            m_driverDetails.DownloadedFileName = driverInfo.DownloadedFileName;
                            m_driverDetails.AvailableDriverVersionQPMFormat = driverInfo.AvailableDriverVersionQPMFormat;
                        }
                    }
                    catch (Exception ex)
                    {
                        // On malformed JSON, m_driverDetails is left as it was and startup
                        // continues.
                        Logger.Get.Error("Error reading GPU driver details from user preferences: {0}", ex.Message);
                    }
                }
            };

            // Save any data we have regarding drivers
            Events.View.WindowClosed += (object sender, EventArgs e) =>
            {
                // Persists availability and download info on close, so the next launch can reuse
                // an already downloaded package.
                UpdatePreferenceFile();
            };

            // Backend UI events can arrive for many types; only SystemInfoReady is handled here.
            CoreBackendWrapper.CoreBackend.RaiseUIEvent += (object o, CoreInterface.UIEvent e) =>
            {
                // Listem to driver updates
                if (e.type == CoreInterface.UIEventType.SystemInfoReady)
                {
                    // Only the "DriverDate" and "DriverVersion" keys are used; any other key is
                    // ignored.
                    foreach (KeyValuePair<string, string> data in CoreBackendWrapper.CoreBackend.GetDriverInfo())
                    {
                        if (data.Key == "DriverDate")
                        {
                            // Expects a yyyyMMdd-prefixed string. On an empty or unparsable value
                            // the date becomes default(DateTime), which makes any real available
                            // date count as newer.
                            m_driverDetails.ParseCurrentDriverDate(data.Value);
                        }
                        else if (data.Key == "DriverVersion")
                        {
                            m_driverDetails.CurrentDriverVersion = data.Value;
                        }
                    }

                    // A failure writing LocalSettings is logged and does not stop the rest of this
                    // handler.
                    if (updateLocalSettings)
                    {
                        // update local settings structures
                        try
                        {
                            var settings = Windows.Storage.ApplicationData.Current.LocalSettings;

                            // Stored as a culture-formatted short date string, not as a DateTime.
                            settings.Values["InstalledDriverDate"] = m_driverDetails.CurrentDateString();
                            settings.Values["InstalledDriverVersion"] = m_driverDetails.CurrentDriverVersion;
                            settings.Values["CheckEarlyReleaseDriver"] = m_checkEarlyReleaseDrivers;
                        }
                        catch (Exception ex)
                        {
                            Logger.Get.Error("Error updating GPU driver settings structures: {0}", ex.Message);
                        }
                    }

                    // Exact string equality: when the installed version matches the last known
                    // available version, Reset clears the available info and deletes the
                    // downloaded package. If both versions are empty, they also match and Reset
                    // runs.
                    if (m_driverDetails.DriverIsCurrent())
                    {
                        // The updated driver version is the same as our most recent found available release
                        Reset();
                    }

                    // Raised after the details are updated, so listeners can read
                    // GetInstalledDriverVersion and GetInstalledDriverDateString straight away.
                    Events.Controller.InstalledDriverVersionAvailable?.Invoke(this, EventArgs.Empty);
                }
            };

            // The automatic startup check passes false, so it sends no telemetry event and is
            // reported as not user-initiated.
            Events.Controller.SystemInfoInitComplete += (object o, EventArgs args) =>
            {
                GetLatestDriverRelease(false);
            };

            // =========================================================================
            // Handle driver check update events that may be received from other purposes
            //
            Events.Controller.QueryQPMForAvailableDriversComplete += (object o, Events.DriverInfoArgs e) =>
            {
                // The date is derived from e.DriverVersion through ParseDriverVersionStr, not from
                // e.DriverDate. The universal version is kept for the later download URL lookup.
                if (e.IsSuccess)
                {
                    m_driverDetails.ParseAvailableDriverDate(e.DriverVersion, e.UniversalVersion);
                    // DriverType was produced by driverType.ToString(), so it parses back. An
                    // unparsable value sets the field to the enum's default.
                    Enum.TryParse(e.DriverType, out m_driverDetails.AvailableDriverType);
                    m_driverDetails.AvailableDriverBranch = e.DriverBranch;
                }

                // The flag is read and cleared before reporting, so a later automatic check is not
                // mistaken for a user-initiated one.
                bool isUserInitiated = m_isUpdateCheckUserInitiated;
                m_isUpdateCheckUserInitiated = false;
                DriverCheckUpdateComplete(e.IsSuccess, e.ErrorMessage, e.ErrorType, isUserInitiated);
            };

            // ==========================================================================
            // Handle driver download events that may be received from other purposes
            //
            Events.Controller.LatestDriverDownloadFromQPMComplete += (object o, Events.DriverDownloadStatusArgs e) =>
            {
                // Raised from the download task on a thread-pool thread. The status fields are set
                // here, and the UI-facing work is queued to the main thread below.
                if (e.IsDownloadComplete)
                {
                    DriverDownloadStatus = DriverDownloadStatus.Downloaded;
                    m_driverDetails.DownloadedDriverVersion = e.Version;
                    m_driverDetails.DownloadedFileName = e.DownloadedFileName;
                }
                else
                {
                    DriverDownloadStatus = DriverDownloadStatus.None;
                }

                // Publish driver download complete event after the UI values are updated
                Globals.mainThreadQueue.TryEnqueue(new DispatcherQueueHandler(() =>
                {
                    // DriverDownloadComplete goes out before the failure dialog or the install
                    // prompt, so the page can update its state first.
                    Events.Controller.DriverDownloadComplete?.Invoke(this, new Events.DriverDownloadStatusArgs { IsDownloadComplete = e.IsDownloadComplete });

                    if (!e.IsDownloadComplete)
                    {
                        // The message names AvailableDriverVersion, the version that was
                        // requested.
                        Events.Controller.ShowMessageDialog?.Invoke(this, new Events.ShowMessageDialogArgs { Content = "Downloading GPU driver v" + m_driverDetails.AvailableDriverVersion + " failed." });
                    }
                    else
                    {
                        // Ask the user before installing the downloaded driver
                        InstallDriversWithWarningDialog();
                    }
                }));
            };

            // ==========================================================================
            // Handle driver install events that may be received from other purposes
            //
            Events.Controller.LatestDriverInstallComplete += (object o, Events.DriverInstallStatusArgs e) =>
            {
                // This must happen in the main thread
                Globals.mainThreadQueue.TryEnqueue(new DispatcherQueueHandler(() =>
                {
                    // Runs on the main thread because it shows dialogs and starts the restart.
                    // DriverInstallComplete at the end is raised on both outcomes.
                    if (!e.IsInstallSuccess)
                    {
                        // Leaving the status at None makes IsUpdateInProgress false again, so the
                        // user can retry.
                        DriverInstallStatus = DriverInstallStatus.None;
                        Events.Controller.ShowMessageDialog?.Invoke(this, new Events.ShowMessageDialogArgs { Content = "Installation of GPU driver v" + m_driverDetails.AvailableDriverVersion + " failed." });
                    }
                    else
                    {
                        DriverInstallStatus = DriverInstallStatus.Installed;
                        // Cleared before saving so that the persisted JSON does not advertise the
                        // just-installed driver as an update after the restart.
                        m_driverDetails.NewDriverUpdateAvailable = false;

                        // Save preferences BEFORE restart (critical for state preservation)
                        UpdatePreferenceFile();
                        // The order matters here: preferences are saved, then the core service is
                        // shut down, then the restart is scheduled.
                        Logger.Get.Info("Preferences saved before restart");

                        // Shut down the core service and restart the app
                        CoreBackendWrapper.CoreBackend.ShutdownCoreService();
                        // TriggerAppRestart is async void and awaits 500 ms first, so it returns
                        // at once and DriverInstallComplete below still runs before the restart
                        // call.
                        TriggerAppRestart();
                    }

                    Events.Controller.DriverInstallComplete?.Invoke(this, e);
                }));
            };

            // =========================================================================
            // Handle driver check update UI events to kick off operation
            //
            Events.View.DriverCheckUpdateClicked += (object o, EventArgs e) =>
            {
                // Set before the check starts, so the completion handler reports IsUserInitiated
                // as true. GetLatestDriverRelease defaults to sending telemetry.
                m_isUpdateCheckUserInitiated = true;
                GetLatestDriverRelease();
            };

            // ==========================================================================
            // Handle driver download UI events to kick off operation
            //
            Events.View.DriverUpdateClicked += (object o, EventArgs e) =>
            {
                // Check to see if the latest driver been downloaded
                if (DriverDownloadStatus == DriverDownloadStatus.Downloaded &&
                    File.Exists(m_driverDetails.DownloadedFileName) &&
                    m_driverDetails.AvailableVersionIsDownloaded())
                {
                    // The package is reused only when all three hold: status is Downloaded, the
                    // file is still on disk, and its version equals the available one. For
                    // example, a file that was deleted outside the app forces a fresh download.
                    Events.Controller.DriverDownloadComplete?.Invoke(this, new Events.DriverDownloadStatusArgs { IsDownloadComplete = true });

                    // Since we have the driver we can directly go and install it
                    InstallDriversWithWarningDialog();
                }
                else
                {
                    // Initiated makes IsUpdateInProgress true while the URL lookup runs, before
                    // DownloadLatestDriversAsync switches the status to Downloading.
                    DriverDownloadStatus = DriverDownloadStatus.Initiated;
                    GetLatestDriverDownloadLink();
                }
            };

            // ==========================================================================
            // Handle driver update settings changed
            //
            Events.View.SettingChanged += (object o, Events.SettingArgs args) =>
            {
                // Only the early-release user preference is handled. Choosing the value already in
                // effect does nothing, so it does not trigger a redundant check.
                if (args.Type == ComboSetting.SettingType.UserPreference)
                {
                    if (args.Name == Strings.INCLUDE_EARLY_RELEASE_GPU_DRIVER)
                    {
                        // Any value other than Strings.YES counts as disabled.
                        bool enabled = (args.Value == Strings.YES);
                        if (enabled != m_checkEarlyReleaseDrivers)
                        {
                            // Toggling the early release driver setting should trigger
                            // a new user initiated check for driver update
                            m_checkEarlyReleaseDrivers = enabled;
                            // Stored as "True" or "False", the form bool.TryParse in the
                            // constructor reads back.
                            Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.CheckEarlyReleaseGPUDriver, m_checkEarlyReleaseDrivers.ToString());

                            if (updateLocalSettings)
                            {
                                // update local settings structures
                                try
                                {
                                    var settings = Windows.Storage.ApplicationData.Current.LocalSettings;
                                    settings.Values["CheckEarlyReleaseDriver"] = m_checkEarlyReleaseDrivers;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Get.Error("Error updating GPU driver type in local settings: {0}", ex.Message);
                                }
                            }

                            m_isUpdateCheckUserInitiated = true;
                            // A new check is needed because the set of driver types queried now
                            // includes or excludes early-release drivers.
                            GetLatestDriverRelease(true);
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Reads the flag set by DriverCheckUpdateComplete or restored from preferences. No
        /// PropertyChanged is raised for it.
        /// </summary>
        public bool DriverUpdateAvailable => m_driverDetails.NewDriverUpdateAvailable;

        // Are we currently updating the driver (downloading or installing)?
        public bool IsUpdateInProgress => (DriverDownloadStatus == DriverDownloadStatus.Initiated || 
                                          DriverDownloadStatus == DriverDownloadStatus.Downloading ||
                                          DriverInstallStatus == DriverInstallStatus.Initiated || 
                                          DriverInstallStatus == DriverInstallStatus.Installing);

        /// <summary>
        /// Read-only view of the preference. It changes only through the SettingChanged handler.
        /// </summary>
        public bool CheckEarlyReleaseDrivers => m_checkEarlyReleaseDrivers;

        /// <summary>
        /// Formats hours:minutes:seconds:milliseconds. TimeSpan.Hours wraps at 24, so days are
        /// dropped. For example, 1.5 s becomes "00:00:01:500".
        /// </summary>
        public string CheckForUpdateQueryDurationString()
        {
            return $"{m_driverDetails.CheckForUpdateQueryDuration.Hours:D2}:{m_driverDetails.CheckForUpdateQueryDuration.Minutes:D2}:{m_driverDetails.CheckForUpdateQueryDuration.Seconds:D2}:{m_driverDetails.CheckForUpdateQueryDuration.Milliseconds:D3}";
        }

        public string GetAvailableDriverVersion()
        {
            return m_driverDetails.AvailableDriverVersion;
        }

        public string GetInstalledDriverVersion()
        {
            return m_driverDetails.CurrentDriverVersion;
        }

        /// <summary>
        /// Sets both statuses to None and clears everything except the installed-driver fields and
        /// AvailableDriverType. It also deletes the downloaded package from disk.
        /// </summary>
        private void Reset()
        {
            DriverDownloadStatus = DriverDownloadStatus.None;
            DriverInstallStatus = DriverInstallStatus.None;
            m_driverDetails.Reset();
        }

        /// <summary>
        /// Serializes every non-[JsonIgnore] field, including the durations and the size, although
        /// only some of these are read back at startup.
        /// </summary>
        private void UpdatePreferenceFile()
        {
            string driverPreference = JsonConvert.SerializeObject(m_driverDetails);
            Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.DriverDetails, driverPreference);
        }

        /// <summary>
        /// Queues to the main thread because it sets bound properties. It has three outcomes: a
        /// failed check, an update available (installed date earlier than available date), or no
        /// update. Each outcome sets NewDriverUpdateAvailable and then raises
        /// DriverCheckUpdateComplete.
        /// </summary>
        private void DriverCheckUpdateComplete(bool isSuccess, string errorMessage = "", string errorType = "", bool isUserInitiated = false)
        {
            Globals.mainThreadQueue.TryEnqueue(new DispatcherQueueHandler(() =>
            {
                // The current text is refreshed on every outcome, including failure, because the
                // installed driver is known independently of the query.
                CurrentReleaseVersion = m_driverDetails.CurrentDriverType + " " + m_driverDetails.CurrentDriverVersion;
                CurrentReleaseDate = m_driverDetails.CurrentDateString();
                 
                // Convert errorType to UpdateCheckErrorType
                Events.UpdateCheckErrorType updateErrorType = Events.UpdateCheckErrorType.None;

                if (!isSuccess)
                {
                    // A failed query hides any previously shown update rather than leaving stale
                    // data on screen.
                    AvailableReleaseVersion = "";
                    AvailableReleaseDate = "";
                    m_driverDetails.NewDriverUpdateAvailable = false;
                    // An empty or unrecognised errorType yields the enum's default value.
                    Enum.TryParse(errorType, out updateErrorType);
                }
                else if (m_driverDetails.IsUpdateAvailable())
                {
                    // Only EarlyRelease gets the early-release label; every other type is shown
                    // with the game-ready label.
                    var driverType = m_driverDetails.AvailableDriverType == SnapdragonControlUtilities.QPMApiClient.DriverType.EarlyRelease ? Strings.EARLY_RELEASE_DRIVER : Strings.GAME_READY_DRIVER;
                    // The comparison is case-insensitive through ToLower. A "production" branch
                    // adds nothing, while a branch such as "beta" appends " beta" after the
                    // version.
                    var branch = m_driverDetails.AvailableDriverBranch.ToLower() == "production" ? "" : " " + m_driverDetails.AvailableDriverBranch;
                    AvailableReleaseVersion = driverType + " " + m_driverDetails.AvailableDriverVersion + branch;
                    AvailableReleaseDate = m_driverDetails.AvailableDateString();
                    m_driverDetails.NewDriverUpdateAvailable = true;

                    // if we have downloaded the available version, update the driver status
                    // to downloaded
                    if (m_driverDetails.AvailableVersionIsDownloaded())
                    {
                        // If the available version matches what was downloaded earlier (for
                        // example, restored from preferences), the Update click can skip the
                        // download.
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

                // Recorded even when the check failed, so LastChecked reflects the last attempt,
                // not the last success.
                this.LastChecked = DateTime.Now;

                // Listeners get the error type already converted, plus whether the user started
                // the check.
                Events.Controller.DriverCheckUpdateComplete?.Invoke(this, new Events.UpdateDriverArgs 
                {
                    IsNewDriverAvailable = m_driverDetails.NewDriverUpdateAvailable,
                    IsSuccess = isSuccess,
                    ErrorMessage = errorMessage,
                    ErrorType = updateErrorType,
                    IsUserInitiated = isUserInitiated
                });
            }));
        }

        // ================================================================================
        //
        // Driver Update Check
        //
        // ================================================================================

        private void GetLatestDriverRelease(bool sendTelemetry = true)
        {
            // Devices other than the one chipset in Globals.SC_CHIPSET_SC8380_24_XP skip the
            // remote query. Their available info is cleared and the check is reported as a
            // success, and with a default available date IsUpdateAvailable is false, so the UI
            // shows no update and no error.
            if (Models.Manager.SystemInfoModel.SnapdragonChipset != Globals.SC_CHIPSET_SC8380_24_XP)
            {
                Logger.Get.Info("GPU driver update check is not supported on this device. Skipping QPM query.");
                m_driverDetails.NewDriverUpdateAvailable = false;
                m_driverDetails.AvailableDriverReleaseDate = default(DateTime);
                m_driverDetails.AvailableDriverVersion = "";
                m_driverDetails.DownloadedDriverVersion = "";
                m_driverDetails.DownloadedFileName = "";
                m_driverDetails.AvailableDriverVersionQPMFormat = "";
                DriverCheckUpdateComplete(true);
                return;
            }

            // Runs on the thread pool and returns at once. The result reaches the model only
            // through QueryQPMForAvailableDriversComplete.
            Task.Run(async () =>
            {
                await GetLatestDriverReleaseAsync(sendTelemetry);
            });
        }

        /// <summary>
        /// Queries each allowed driver type in turn and keeps the one whose version string parses
        /// to the newest release date. Success means at least one query succeeded. If game-ready
        /// fails but early-release succeeds, the result is a success with no error. If both fail,
        /// the first failure's error text is kept.
        /// </summary>
        private async Task GetLatestDriverReleaseAsync(bool sendTelemetry = true)
        {
            Events.DriverInfoArgs driverInfo = new()
            {
                IsSuccess = false
            };

            // Game-ready is always queried, and early-release is added only when the preference is
            // on.
            List<QPMApiClient.DriverType> driverTypes = new List<QPMApiClient.DriverType> { QPMApiClient.DriverType.GameReady };

            if (m_checkEarlyReleaseDrivers)
            {
                driverTypes.Add(QPMApiClient.DriverType.EarlyRelease);
            }

            // find the latest driver based on the user's setting. We will check multiple
            // driver types if the user wants to include early release drivers
            DateTime newestReleaseDate = DateTime.MinValue;
            TimeSpan totalDuration = TimeSpan.Zero;
            // The same branch name is used for every driver type queried.
            var branchName = QPMApiClient.GetDriverBranchName();

            foreach (var driverType in driverTypes)
            {
                // Make the call
                var productId = QPMApiClient.GetDriverProductId(driverType);
                bool useAuthAPI = QPMApiClient.ShouldUseAuthAPIForDriver(driverType);
                // The returned date is passed on as DriverDate, but the choice between driver
                // types relies on the date parsed from the version string.
                var (success, date, universalVersion, driver, branch, duration, errorMsg, errorType) = await QPMApiClient.GetLatestUniversalDriverReleaseAsync(productId, branchName, useAuthAPI, Models.Manager.SystemInfoModel.SnapdragonChipset);

                // Durations add up across types, so the telemetry value covers every query made in
                // this check.
                totalDuration += duration;

                if (success)
                {
                    Logger.Get.Info($"Successfully got latest release info for {driverType} GPU drivers. Branch: {branch}; Date: {date}; Version: {driver}");

                    // Parse driver version and take the newest one
                    var (releaseDate, driverStr) = QPMApiClient.ParseDriverVersionStr(driver);

                    // The comparison is strict, so on equal dates the type queried first,
                    // game-ready, wins.
                    if (releaseDate > newestReleaseDate)
                    {
                        newestReleaseDate = releaseDate;
                        driverInfo.DriverDate = date;
                        driverInfo.DriverVersion = driver;
                        driverInfo.UniversalVersion = universalVersion;
                        driverInfo.DriverType = driverType.ToString();
                        driverInfo.DriverBranch = branch;
                    }

                    // One success clears any error recorded by an earlier failed query.
                    driverInfo.IsSuccess = true;
                    driverInfo.ErrorMessage = string.Empty;
                    driverInfo.ErrorType = string.Empty;
                }
                else
                {
                    Logger.Get.Error($"Unable to get {driverType} GPU driver info from QPM.");
                    
                    // Only set error info if we don't already have a successful result
                    if (!driverInfo.IsSuccess && string.IsNullOrEmpty(driverInfo.ErrorMessage))
                    {
                        driverInfo.ErrorMessage = errorMsg;
                        driverInfo.ErrorType = errorType;
                    }
                }
            }

            // Update the check duration to reflect the total time for all queries
            m_driverDetails.CheckForUpdateQueryDuration = totalDuration;

            // Query the current installed driver type
            await GetCurrentDriverTypeAsync();

            // GetCurrentDriverTypeAsync is awaited first, so CurrentReleaseVersion built by the
            // completion handler already includes the type label.
            Events.Controller.QueryQPMForAvailableDriversComplete?.Invoke(this, driverInfo);

            if (sendTelemetry)
            {
                // Telemetry gets the same args as the model's own completion handler.
                Events.Controller.SendTelemetryQueryQPMAvailableDriversComplete?.Invoke(this, driverInfo);
            }
        }

        /// <summary>
        /// Runs only while the installed type is unknown and the installed version is known. Once a
        /// type is found, later checks skip the lookups.
        /// </summary>
        private async Task GetCurrentDriverTypeAsync()
        {
            // Check if we need to determine the current driver type
            if (string.IsNullOrEmpty(m_driverDetails.CurrentDriverType) && !string.IsNullOrEmpty(m_driverDetails.CurrentDriverVersion))
            {
                // Try to find the current driver type by checking each driver type
                foreach (var driverType in Enum.GetValues(typeof(QPMApiClient.DriverType)))
                {
                    // Enum values are tried in declared order, and the first type whose product
                    // lists the installed version wins.
                    var enumDriverType = (QPMApiClient.DriverType)driverType;
                    var productId = QPMApiClient.GetDriverProductId(enumDriverType);
                    
                    bool isInstalled = await QPMApiClient.FindInstalledDriverVersion(m_driverDetails.CurrentDriverVersion, productId, Models.Manager.SystemInfoModel.SnapdragonChipset);
                    
                    if (isInstalled)
                    {
                        // Any matching type other than EarlyRelease is labelled as game-ready.
                        m_driverDetails.CurrentDriverType = (enumDriverType == QPMApiClient.DriverType.EarlyRelease) ? Strings.EARLY_RELEASE_DRIVER : Strings.GAME_READY_DRIVER;
                        Logger.Get.Info($"Installed GPU driver version {m_driverDetails.CurrentDriverVersion} identified as {m_driverDetails.CurrentDriverType}.");
                        return;
                    }
                }
                
                // CurrentDriverType stays empty, so the lookup is retried on the next check.
                Logger.Get.Warning($"Unable to determine the GPU driver type for installed version {m_driverDetails.CurrentDriverVersion}.");
            }
        }

        // ================================================================================
        //
        // Driver Download
        //
        // ================================================================================

        private void GetLatestDriverDownloadLink()
        {
            // Kick OFF
            Task.Run(async () =>
            {
                // Returns at once. The outcome arrives through
                // LatestDriverDownloadFromQPMComplete.
                await GetLatestDriverDownloadLinkAsync();
            });
        }

        /// <summary>
        /// Uses AvailableDriverType and AvailableDriverVersionQPMFormat from the last check or from
        /// restored preferences. A null or empty URL is reported as a failed download, which the
        /// handler turns into status None and a failure dialog.
        /// </summary>
        private async Task GetLatestDriverDownloadLinkAsync()
        {
            // 1st step get the download link for the available driver from the QPM API
            var productId = QPMApiClient.GetDriverProductId(m_driverDetails.AvailableDriverType);
            bool useAuthAPI = QPMApiClient.ShouldUseAuthAPIForDriver(m_driverDetails.AvailableDriverType);
            string downloadURL = await QPMApiClient.GetDownloadUrlAsync(productId, m_driverDetails.AvailableDriverVersionQPMFormat, useAuthAPI);

            m_driverDownloadURL = downloadURL;
            if (!string.IsNullOrEmpty(m_driverDownloadURL))
            {
                Logger.Get.Info($"Successfully got the {m_driverDetails.AvailableDriverType} GPU driver download URL.");
                // Get the latest driver on the local device
                await DownloadLatestDriversAsync(m_driverDownloadURL);
            }
            else
            {
                Logger.Get.Error($"Unable to get the {m_driverDetails.AvailableDriverType} GPU driver download URL from QPM.");
                Events.Controller.LatestDriverDownloadFromQPMComplete?.Invoke(this, new Events.DriverDownloadStatusArgs { IsDownloadComplete = false });
            }
        }

        /// <summary>
        /// Reports through LatestDriverDownloadFromQPMComplete whether or not the download
        /// succeeds. On failure, only the duration is recorded, and the previous size value stays.
        /// </summary>
        private async Task DownloadLatestDriversAsync(string Url)
        {
            Events.DriverDownloadStatusArgs downloadStatus = new()
            {
                IsDownloadComplete = false
            };

            // Set from the download task's thread, so IsUpdateInProgress stays true while the
            // download runs.
            DriverDownloadStatus = DriverDownloadStatus.Downloading;

            // The package file name is built from the available version with a .zip extension.
            string packageName = "Adreno-Driver-" + m_driverDetails.AvailableDriverVersion + ".zip";

            // Use the QPM API to download the package
            var (success, downloadedFile, fileSize, duration) = await QPMApiClient.DownloadPackageAsync(Url, m_downloadLocation, packageName);

            // Version and file name are carried in the event args, and the handler stores them in
            // m_driverDetails.
            if (success)
            {
                downloadStatus.IsDownloadComplete = true;
                downloadStatus.Version = m_driverDetails.AvailableDriverVersion;
                downloadStatus.DownloadedFileName = downloadedFile;
                
                // Store the downloaded file size
                m_driverDetails.DownloadedDriverSizeInBytes = fileSize;
            }

            // Track the download duration
            m_driverDetails.DriverDownloadDuration = duration;

            // Raised from this thread-pool thread. The handler marshals its UI work itself.
            Events.Controller.LatestDriverDownloadFromQPMComplete?.Invoke(this, downloadStatus);
        }

        // ================================================================================
        //
        // Driver Installation
        //
        // ================================================================================

        private void InstallDrivers()
        {
            // Kick OFF
            Task.Run(async () =>
            {
                await InstallDriversAsync();
            });
        }

        /// <summary>
        /// Extracts the downloaded zip into a sibling folder named after it, for example a file
        /// ending pkg.zip into a folder pkg. It runs the first installer found, elevated, and waits
        /// for it. It then removes the folder and reports the result. On any failure, the package
        /// is deleted so the next attempt downloads it again.
        /// </summary>
        private async Task InstallDriversAsync()
        {
            Events.DriverInstallStatusArgs status = new()
            {
                IsInstallSuccess = false
            };

            // unzip into a directory named after the package within the download location
            // so we can find the exe we want to run and not all the other garbage
            string fileName = Path.GetFileNameWithoutExtension(m_driverDetails.DownloadedFileName);
            string extractDestPath = Path.Combine(Path.GetDirectoryName(m_driverDetails.DownloadedFileName), fileName);

            // Track installation timing
            var stopwatch = Stopwatch.StartNew();

            try
            {
                // A leftover folder from an earlier attempt is removed first, so stale files
                // cannot mix with the new ones.
                if (Directory.Exists(extractDestPath))
                {
                    Directory.Delete(extractDestPath, true);
                }
                Directory.CreateDirectory(extractDestPath);
                ZipFile.ExtractToDirectory(m_driverDetails.DownloadedFileName, extractDestPath, true);
            }
            catch (Exception ex)
            {
                // On an unzip failure, the package and the partial folder are removed and failure
                // is reported at once, without recording an install duration.
                Logger.Get.Error("Error unzipping the GPU driver installer: {0}", ex.Message);

                // let's delete it
                m_driverDetails.DeleteDownloadedFile();
                if (Directory.Exists(extractDestPath))
                {
                    Directory.Delete(extractDestPath, true);
                }

                Events.Controller.LatestDriverInstallComplete?.Invoke(this, status);
                return;
            }

            // get install package .exe
            try
            {
                // Searches all subfolders and uses whichever .exe the search lists first. If none
                // exists, indexing throws, the catch below logs it, and the install counts as
                // failed.
                string[] installExes = Directory.GetFiles(extractDestPath, "*.exe", SearchOption.AllDirectories);
                // Directory.GetFiles returns paths that already start with extractDestPath, and
                // Path.Combine with a rooted second argument returns that argument unchanged.
                string installExe = Path.Combine(extractDestPath, installExes[0]);

                // get package execution ready
                ProcessStartInfo installInfo = new()
                {
                    WorkingDirectory = Path.GetDirectoryName(installExe),
                    FileName = installExe,
                    Arguments = " /install",
                    UseShellExecute = true, // the verb is only honoured through the shell
                    Verb = "runas" // require admin privileges
                };
                
                // The "runas" verb asks for elevation. If the user declines the prompt,
                // Process.Start throws, and the catch below treats that as a failed install.
                using (Process installProcess = Process.Start(installInfo))
                {
                    // Set only once the process has started, so during extraction the status is
                    // still Initiated.
                    DriverInstallStatus = DriverInstallStatus.Installing;
                    await installProcess.WaitForExitAsync();
                    
                    // Only exit code 0 counts as success; the code is logged for any other value.
                    if (installProcess.ExitCode == 0)
                    {
                        // success!
                        status.IsInstallSuccess = true;
                        Logger.Get.Info("GPU driver v" + m_driverDetails.AvailableDriverVersion + " installation successful.");
                    }
                    else
                    {
                        Logger.Get.Error($"GPU driver v{m_driverDetails.AvailableDriverVersion} installation failed with error code {installProcess.ExitCode}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Get.Error("GPU driver installation failed: {0}", ex.Message);
                // Fall through to cleanup
            }

            // Stop timing and record the duration
            stopwatch.Stop();
            // The stopwatch started before extraction, so the duration covers unzipping as well as
            // the installer run.
            m_driverDetails.DriverInstallDuration = stopwatch.Elapsed;

            // remove the staging folder
            try
            {
                // The staging folder is removed on both outcomes. If removing it fails, that is
                // only logged and does not change the result.
                if (Directory.Exists(extractDestPath))
                {
                    Directory.Delete(extractDestPath, true);
                }
            }
            catch (Exception)
            {
                Logger.Get.Warning("Deleting directory '" + extractDestPath + "' failed.");
            }

            // On failure, the package is deleted and the download state is cleared, so the next
            // Update click downloads afresh instead of reusing the package.
            if (!status.IsInstallSuccess)
            {
                Logger.Get.Info("GPU driver installation failed. Cleaning up downloaded installer '" + m_driverDetails.DownloadedFileName + "'.");

                // Since this update failed, we need to set our status back
                // to None since we removed whatever bad driver we downloaded
                // off the device
                m_driverDetails.DeleteDownloadedFile();
                m_driverDetails.DownloadedDriverVersion = "";
                DriverDownloadStatus = DriverDownloadStatus.None;
            }

            // The handler for this event queues to the main thread, where a success saves
            // preferences and restarts the app.
            Events.Controller.LatestDriverInstallComplete?.Invoke(this, status);
        }

        // Tell the UI to update the specified property
        private void RaisePropertyChanged(string property)
        {
            // The setters are called from DriverCheckUpdateComplete inside a main-thread queue, so
            // bound UI sees the change on its own thread.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Same hh:mm:ss:fff format as the query duration, with whole days dropped.
        /// </summary>
        public string DriverDownloadDurationString()
        {
            return $"{m_driverDetails.DriverDownloadDuration.Hours:D2}:{m_driverDetails.DriverDownloadDuration.Minutes:D2}:{m_driverDetails.DriverDownloadDuration.Seconds:D2}:{m_driverDetails.DriverDownloadDuration.Milliseconds:D3}";
        }

        /// <summary>
        /// Covers extraction plus the installer run, in the same format.
        /// </summary>
        public string DriverInstallDurationString()
        {
            return $"{m_driverDetails.DriverInstallDuration.Hours:D2}:{m_driverDetails.DriverInstallDuration.Minutes:D2}:{m_driverDetails.DriverInstallDuration.Seconds:D2}:{m_driverDetails.DriverInstallDuration.Milliseconds:D3}";
        }

        /// <summary>
        /// Divides by 1024 and rounds to two decimals in the current culture. For example, 1536
        /// bytes becomes "1.50 KB".
        /// </summary>
        public string DownloadedDriverSizeString()
        {
            return (m_driverDetails.DownloadedDriverSizeInBytes / 1024.0).ToString("F2") + " KB";
        }

        /// <summary>
        /// True only in the Downloaded state, not while a download is Initiated or Downloading.
        /// </summary>
        public bool IsDriverDownloadSuccess()
        {
            return DriverDownloadStatus == DriverDownloadStatus.Downloaded;
        }

        /// <summary>
        /// Compares release dates rather than versions; see IsUpdateAvailable.
        /// </summary>
        public bool IsDriverUpdateAvailable()
        {
            return m_driverDetails.IsUpdateAvailable();
        }

        /// <summary>
        /// Gives the culture-formatted short date of the installed driver, or the default date if
        /// parsing failed.
        /// </summary>
        public string GetInstalledDriverDateString()
        {
            return m_driverDetails.CurrentDateString();
        }

        /// <summary>
        /// Asks the user before installing. The dialog is anchored to Globals.gamesPage's XamlRoot,
        /// so if that page is absent, ShowAsync fails. That exception is logged, no install starts,
        /// and the status is left unchanged.
        /// </summary>
        private async void InstallDriversWithWarningDialog()
        {
            try
            {
                var dialog = new ContentDialog
                {
                    Title = "GPU Driver Installation",
                    Content = "During the driver installation process, the screen may go blank temporarily. The application will automatically restart once the driver is installed.\n\nClick OK to proceed with the installation.",
                    PrimaryButtonText = "OK",
                    CloseButtonText = "Cancel",
                    DefaultButton = ContentDialogButton.Primary,
                    XamlRoot = Globals.gamesPage?.XamlRoot
                };

                var result = await dialog.ShowAsync();

                // OK sets Initiated and starts the install. Cancel resets to None and raises
                // DriverInstallComplete directly, bypassing LatestDriverInstallComplete, so no
                // failure dialog or restart follows.
                if (result == ContentDialogResult.Primary)
                {
                    Logger.Get.Info("User confirmed driver installation, proceeding...");
                    DriverInstallStatus = DriverInstallStatus.Initiated;
                    InstallDrivers();
                }
                else
                {
                    Logger.Get.Info("User cancelled driver installation");
                    DriverInstallStatus = DriverInstallStatus.None;
                    // The page offers Update again, without the failure message of a real install.
                    Events.Controller.DriverInstallComplete?.Invoke(this, new Events.DriverInstallStatusArgs { IsInstallSuccess = false });
                }
            }
            catch (Exception ex)
            {
                Logger.Get.Error("Failed to show driver install warning dialog: " + ex.Message);
            }
        }

        /// <summary>
        /// The 500 ms delay lets the caller finish its remaining queued work first.
        /// AppInstance.Restart does not return when it succeeds, so the log line after it runs only
        /// if the restart was refused.
        /// </summary>
        private async void TriggerAppRestart()
        {
            try
            {
                await Task.Delay(500);

                // Clean restart using AppInstance.Restart()
                Logger.Get.Info("Restarting application after successful driver installation using AppInstance.Restart...");
                var result = Microsoft.Windows.AppLifecycle.AppInstance.Restart("");
                Logger.Get.Info($"AppInstance.Restart returned: {result}");
            }
            catch (Exception ex)
            {
                Logger.Get.Error("Failed to restart application: " + ex.Message);
            }
        }

        /// <summary>
        /// Shared state for the whole model. The installed driver fields are marked [JsonIgnore],
        /// while availability, download info and telemetry values are serialized to preferences as
        /// one JSON object.
        /// </summary>
        private class DriverDetails
        {

            public DriverDetails()
            {
            }

            /// <summary>
            /// Kept out of preferences, so the installed version, type and date always come from
            /// the live system rather than from a previous run.
            /// </summary>
            [JsonIgnore]
            public string CurrentDriverVersion = "";

            [JsonIgnore]
            public string CurrentDriverType = "";

            [JsonIgnore]
            public DateTime CurrentDriverReleaseDate;

            /// <summary>
            /// These fields are persisted and restored in the constructor's Initialized handler.
            /// </summary>
            public bool NewDriverUpdateAvailable = false;
            public DateTime AvailableDriverReleaseDate;
            /// <summary>
            /// Without a value, this is the enum's first member. Reset does not clear it.
            /// </summary>
            public QPMApiClient.DriverType AvailableDriverType;
            public string AvailableDriverVersion = "";
            public string AvailableDriverBranch = "";
            public string DownloadedDriverVersion = "";
            public string DownloadedFileName = "";
            /// <summary>
            /// This form is sent to GetDownloadUrlAsync, while AvailableDriverVersion is the form
            /// shown to the user.
            /// </summary>
            public string AvailableDriverVersionQPMFormat = "";

            // Downloaded file size in bytes for telemetry
            public long DownloadedDriverSizeInBytes = 0;

            // Time tracking for telemetry
            public TimeSpan CheckForUpdateQueryDuration;
            /// <summary>
            /// The three durations are formatted by the *DurationString methods and cleared by
            /// Reset.
            /// </summary>
            public TimeSpan DriverDownloadDuration = TimeSpan.Zero;
            public TimeSpan DriverInstallDuration = TimeSpan.Zero;

            // Reset all fields except for the current driver information
            // If the driver in the system is current, we can reset our
            // obsolete information
            public void Reset()
            {
                // Deleting the file first also clears DownloadedFileName, so after Reset nothing
                // is marked downloaded.
                DeleteDownloadedFile();
                NewDriverUpdateAvailable = false;
                DownloadedDriverVersion = "";
                AvailableDriverReleaseDate = default;
                AvailableDriverVersion = "";
                AvailableDriverBranch = "";
                AvailableDriverVersionQPMFormat = "";
                CheckForUpdateQueryDuration = TimeSpan.Zero;
                DriverDownloadDuration = TimeSpan.Zero;
                DriverInstallDuration = TimeSpan.Zero;
                DownloadedDriverSizeInBytes = 0;
            }

            /// <summary>
            /// DownloadedFileName is cleared even if the delete failed, so a file that could not be
            /// removed stays on disk with nothing pointing to it.
            /// </summary>
            public void DeleteDownloadedFile()
            {
                // Delete any downloaded file as we'll not use it
                if (!string.IsNullOrEmpty(DownloadedFileName))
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
                        Logger.Get.Warning("Deleting file '" + DownloadedFileName + "' failed.");
                    }
                }

                DownloadedFileName = "";
            }

            /// <summary>
            /// Plain ordinal string equality with no version parsing, so two empty strings also
            /// count as current.
            /// </summary>
            public bool DriverIsCurrent()
            {
                // If the available driver version is the same as the installed version
                // we don't need to do anything, the driver is up to date
                return CurrentDriverVersion == AvailableDriverVersion;
            }

            /// <summary>
            /// Two empty strings compare equal here. The Update click also checks the file and the
            /// status, so an empty match alone does not skip the download.
            /// </summary>
            public bool AvailableVersionIsDownloaded()
            {
                // If the downloaded driver version is the same as the available driver
                // version, we already have the latest driver downloaded and can run it
                return AvailableDriverVersion == DownloadedDriverVersion;
            }

            /// <summary>
            /// True only when the installed date is strictly earlier than the available one. Equal
            /// dates, or a default available date, give false.
            /// </summary>
            public bool IsUpdateAvailable()
            {
                return DateTime.Compare(CurrentDriverReleaseDate, AvailableDriverReleaseDate) < 0;
            }

            /// <summary>
            /// Reads year, month and day from character positions 0-3, 4-5 and 6-7; anything after
            /// position 7 is ignored. An empty or invalid string leaves default(DateTime), and the
            /// error is logged.
            /// </summary>
            public void ParseCurrentDriverDate(string date)
            {
                DateTime driverDate = new();
                if (date.Length > 0)
                {
                    try
                    {
                        var year = int.Parse(date.Substring(0, 4));
                        var month = int.Parse(date.Substring(4, 2));
                        var day = int.Parse(date.Substring(6, 2));
                        driverDate = new DateTime(year, month, day);
                    }
                    catch (Exception ex)
                    {
                        Logger.Get.Error("Current GPU driver date parsing error ({0}): {1}", date, ex.Message);
                    }
                }

                CurrentDriverReleaseDate = driverDate;
            }

            public void ParseAvailableDriverDate(string date, string universalVersion)
            {
                // ParseDriverVersionStr yields both the release date and the display version. The
                // universal version is stored separately for the download URL lookup.
                var (releaseDate, driverStr) = QPMApiClient.ParseDriverVersionStr(date);

                AvailableDriverReleaseDate = releaseDate;
                AvailableDriverVersionQPMFormat = universalVersion;
                AvailableDriverVersion = driverStr;
            }

            /// <summary>
            /// Uses the current culture's short date pattern, so the text differs between locales.
            /// </summary>
            public string CurrentDateString()
            {
                return CurrentDriverReleaseDate.ToShortDateString();
            }

            public string AvailableDateString()
            {
                // For a default date, this gives the short date of DateTime.MinValue.
                return AvailableDriverReleaseDate.ToShortDateString();
            }
        }
    }
}
