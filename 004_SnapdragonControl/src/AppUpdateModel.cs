/*
 * Tracks the installed and available versions of the app and drives its self-update flow: check
 * for a release, download the package, then install it. The constructor only subscribes handlers
 * on the Events hub. Real startup work waits for Events.Core.Initialized, which restores persisted
 * AppDetails from preferences, detects an upgrade that has just finished, and starts a silent
 * check. Each network or install step runs on a background task and reports through a Controller
 * event, and the handler moves UI work onto Globals.mainThreadQueue. State is shared through one
 * AppDetails instance plus the two public status fields, and the steps depend on each other: a
 * check fills AvailableAppVersion, a download needs it and fills DownloadedFileName, and the
 * install needs that file.
 */
using Microsoft.UI.Dispatching;

using Newtonsoft.Json;


using SnapdragonControlUtilities;

using System.ComponentModel;
using System.Reflection;

using System.Diagnostics;
using System.Runtime.InteropServices;

using Windows.Storage;

namespace SnapdragonControl
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bound views refresh when the version, date and
    /// last-checked properties change.
    /// </summary>
    public class AppUpdateModel : INotifyPropertyChanged
    {
        #region Private members
        private string m_currentReleaseVersion;
        private string m_availableReleaseVersion;
        private string m_currentReleaseDate;
        private string m_availableReleaseDate;
        /// <summary>
        /// Stays DateTime.MinValue until the first check completes in AppCheckUpdateComplete.
        /// </summary>
        private DateTime m_lastChecked = DateTime.MinValue;
        /// <summary>
        /// Filled by GetLatestAppDownloadLinkAsync; a null or empty value means no URL was obtained
        /// and the download is reported as failed.
        /// </summary>
        private string m_appDownloadURL = "";
        /// <summary>
        /// These two status values are public fields, not properties, so changing them raises no
        /// PropertyChanged. They are written both from background tasks and from the main queue,
        /// and IsUpdateInProgress reads them.
        /// </summary>
        public AppDownloadStatus AppDownloadStatus;
        public AppInstallStatus AppInstallStatus;
        /// <summary>
        /// Set by the check-button handler and read then cleared by the QPM completion handler,
        /// which marks the next completion as user-initiated.
        /// </summary>
        private bool m_isUpdateCheckUserInitiated = false;
        /// <summary>
        /// A subfolder of the temp directory that holds both the downloaded zip and the installer
        /// extracted from it; it is created in the Initialized handler.
        /// </summary>
        private readonly string m_downloadLocation = Path.Combine(Path.GetTempPath(), "SCP");
        /// <summary>
        /// The single AppDetails instance that every handler reads and writes; its field
        /// initializers take the installed version from the running assembly.
        /// </summary>
        private AppDetails m_appDetails = new AppDetails();
        #endregion

        #region Public properties
        /// <summary>
        /// Each setter raises PropertyChanged with a literal name, and that literal must match the
        /// property name or bindings will not update.
        /// </summary>
        public string CurrentReleaseVersion
        {
            get { return m_currentReleaseVersion; }
            private set
            {
                m_currentReleaseVersion = value;
                RaisePropertyChanged("CurrentReleaseVersion");
            }
        }

        public string AvailableReleaseVersion
        {
            get { return m_availableReleaseVersion; }
            private set
            {
                m_availableReleaseVersion = value;
                RaisePropertyChanged("AvailableReleaseVersion");
            }
        }

        public string CurrentReleaseDate
        {
            get { return m_currentReleaseDate; }
            private set
            {
                m_currentReleaseDate = value;
                RaisePropertyChanged("CurrentReleaseDate");
            }
        }

        public string AvailableReleaseDate
        {
            get { return m_availableReleaseDate; }
            private set
            {
                m_availableReleaseDate = value;
                RaisePropertyChanged("AvailableReleaseDate");
            }
        }

        public DateTime LastChecked
        {
            get { return m_lastChecked; }
            private set
            {
                m_lastChecked = value;
                RaisePropertyChanged("LastChecked");
            }
        }

        /// <summary>
        /// Reads the AppDetails flag directly and raises no notification, so views must read it
        /// again after the AppCheckUpdateComplete event.
        /// </summary>
        public bool AppUpdateAvailable
        {
            get { return m_appDetails.NewAppUpdateAvailable; }
        }

        /// <summary>
        /// True only while a download or install is initiated or running. For example, with the
        /// download status Downloaded and the install status None it returns false, so a finished
        /// download alone does not count as in progress.
        /// </summary>
        public bool IsUpdateInProgress
        {
            get
            {
                return AppDownloadStatus == AppDownloadStatus.Initiated ||
                       AppDownloadStatus == AppDownloadStatus.Downloading ||
                       AppInstallStatus == AppInstallStatus.Initiated ||
                       AppInstallStatus == AppInstallStatus.Installing;
            }
        }
        #endregion

        #region Public constructor
        /// <summary>
        /// When updateLocalSettings is false, the installed date and version are not written to
        /// LocalSettings. Apart from seeding the four properties, everything here is subscription,
        /// and all subscriptions stay attached for the object's lifetime.
        /// </summary>
        public AppUpdateModel(bool updateLocalSettings = true)
        {
            // At construction AvailableAppVersion is empty and AvailableAppReleaseDate is
            // DateTime's default, so the available date shows that default's short date until a
            // check succeeds.
            CurrentReleaseVersion = m_appDetails.InstalledAppVersion;
            AvailableReleaseVersion = m_appDetails.AvailableAppVersion;
            CurrentReleaseDate = m_appDetails.CurrentDateString();
            AvailableReleaseDate = m_appDetails.AvailableDateString();

            Events.Core.Initialized += (object o, EventArgs e) =>
            {
                // Creates the temp folder before anything is downloaded or extracted into it.
                if(!Directory.Exists(m_downloadLocation))
                {
                    Directory.CreateDirectory(m_downloadLocation);
                }

                // Read saved app details from user preferences.
                String savedAppDetailsStr = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.AppDetails);
                if(!string.IsNullOrEmpty(savedAppDetailsStr))
                {
                    try
                    {
                        var slavedAppDetails = JsonConvert.DeserializeObject<AppDetails>(savedAppDetailsStr);

                        // Check if the updated release available date from QPM is later that the one in saved app details.
                        if(DateTime.Compare(m_appDetails.AvailableAppReleaseDate, slavedAppDetails.AvailableAppReleaseDate) < 0)
                        {
                            m_appDetails.NewAppUpdateAvailable = slavedAppDetails.NewAppUpdateAvailable;
                            m_appDetails.AvailableAppReleaseDate = slavedAppDetails.AvailableAppReleaseDate;
                            m_appDetails.AvailableAppVersion = slavedAppDetails.AvailableAppVersion;
                            m_appDetails.AvailableAppBranch = slavedAppDetails.AvailableAppBranch;
                            m_appDetails.DownloadedAppVersion = slavedAppDetails.DownloadedAppVersion;
                            m_appDetails.DownloadedFileName = slavedAppDetails.DownloadedFileName;
                            m_appDetails.AvailableAppVersionQPMFormat = slavedAppDetails.AvailableAppVersionQPMFormat;
                        }
                    }
                    catch(Exception ex)
                    {
                        // Bad or unreadable saved JSON is logged and skipped, and startup
                        // continues with defaults.
                        Logger.Get.Error("Error reading app details from user preferences: {0}", ex.Message);
                    }
                }

                if(m_appDetails.AppIsCurrent() && m_appDetails.NewAppUpdateAvailable)
                {
                    // Installed app version is current, but install status is not yet updated. Mark the app as upgraded and update the UI.
                    m_appDetails.InstalledAppReleaseDate = m_appDetails.AvailableAppReleaseDate;
                    // These read AvailableAppVersion and its date before Reset clears them; the
                    // success dialog text also depends on this order.
                    CurrentReleaseVersion = m_appDetails.AvailableAppVersion;
                    CurrentReleaseDate = m_appDetails.AvailableDateString();
                    m_appDetails.NewAppUpdateAvailable = false;

                    Events.Controller.ShowMessageDialog?.Invoke(this, new Events.ShowMessageDialogArgs { Content = $"Successfully installed Snapdragon Control Panel v{m_appDetails.AvailableAppVersion}." });

                    Events.AppInstallStatus args = new Events.AppInstallStatus();
                    args.IsInstallSuccess = true;
                    Events.Controller.AppInstallComplete?.Invoke(this, args);

                    // Deletes the downloaded zip and clears the available-release fields, since
                    // that release is now the installed one.
                    Reset();
                }

                // Any exception from LocalSettings is logged and ignored so the rest of
                // initialization still runs.
                if(updateLocalSettings)
                {
                    try
                    {
                        ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
                        localSettings.Values["InstalledACPDate"] = m_appDetails.CurrentDateString();
                        localSettings.Values["InstalledACPVersion"] = m_appDetails.InstalledAppVersion;
                    }
                    catch (Exception ex)
                    {
                        Logger.Get.Error("Error updating app settings structures: {0}", ex.Message);
                    }
                }

                // Silent startup check: no telemetry is sent, and m_isUpdateCheckUserInitiated
                // stays false, so the completion is reported as automated.
                GetLatestAppRelease(false);
            };

            Events.View.WindowClosed += (object sender, EventArgs e) =>
            {
                // Persists AppDetails as JSON so the next launch can restore the pending-update
                // state.
                UpdatePreferenceFile();
            };

            // QPM API to query the available app update is complete.
            Events.Controller.QueryQPMForAvailableAppComplete += (object o, Events.AppInfoArgs e) =>
            {
                // Runs on the background task that raised the event. On failure the previously
                // known available fields in AppDetails are left untouched, and only the UI values
                // are cleared later in AppCheckUpdateComplete.
                if(e.IsSuccess)
                {
                    m_appDetails.ParseAvailableAppDate(e.AppDate);
                    m_appDetails.AvailableAppVersion = e.AppVersion;
                    m_appDetails.AvailableAppBranch = e.AppBranch;
                }

                // Capture this in a local variable just in case a new update check is called again before this is released.
                bool isUserInitiated = m_isUpdateCheckUserInitiated;
                m_isUpdateCheckUserInitiated = false;
                AppCheckUpdateComplete(e.IsSuccess, e.ErrorMessage, e.ErrorType, isUserInitiated);
            };

            // Latest available app download complete.
            Events.Controller.LatestAppDownloadFromQPMComplete += (object o, Events.AppDownloadStatus e) =>
            {
                // The status is set on the background thread before the main-queue hop, so the
                // reuse check in the update-click handler sees Downloaded as soon as the file
                // exists.
                if(e.IsDownloadComplete)
                {
                    AppDownloadStatus = AppDownloadStatus.Downloaded;
                    m_appDetails.DownloadedAppVersion = e.Version;
                    m_appDetails.DownloadedFileName = e.DownloadedFileName;
                }
                else
                {
                    AppDownloadStatus = AppDownloadStatus.None;
                }

                // The UI event, the failure dialog and the start of the install all run on the
                // main queue.
                Globals.mainThreadQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
                {
                    Events.Controller.AppDownloadComplete?.Invoke(this, new Events.AppDownloadStatus { IsDownloadComplete = e.IsDownloadComplete });
                    if(!e.IsDownloadComplete)
                    {
                        Events.Controller.ShowMessageDialog?.Invoke(this, new Events.ShowMessageDialogArgs { Content = $"Downloading Snapdragon Control Panel v{m_appDetails.AvailableAppVersion} failed." });
                    }
                    else
                    {
                        // Initiated is set before the task starts, so IsUpdateInProgress stays
                        // true until InstallAppAsync switches the status to Installing.
                        AppInstallStatus = AppInstallStatus.Initiated;
                        InstallApp();
                    }
                });
            };

            // App installation is complete.
            Events.Controller.LatestAppInstallComplete += (object o, Events.AppInstallStatus e) =>
            {
                // Only failure is handled here. On success nothing is shown now: the success
                // dialog and AppInstallComplete come from the Initialized handler on the next
                // launch, when AppIsCurrent matches.
                Globals.mainThreadQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
                {
                    if(!e.IsInstallSuccess)
                    {
                        AppInstallStatus = AppInstallStatus.None;
                        Events.Controller.ShowMessageDialog?.Invoke(this, new Events.ShowMessageDialogArgs { Content = $"Installation of Snapdragon Control Panel v{m_appDetails.AvailableAppVersion} failed." });
                        Events.Controller.AppInstallComplete?.Invoke(this, e);
                    }
                });
            };

            // Manual app update button clicked
            Events.View.AppCheckUpdateClicked += (object o, EventArgs e) =>
            {
                // The flag must be set before the check starts so that its completion is reported
                // as user-initiated; this path also sends telemetry because sendTelemetry defaults
                // to true.
                m_isUpdateCheckUserInitiated = true;
                GetLatestAppRelease();
            };

            // App downloadand install button is clicked.
            Events.View.AppUpdateClicked += (object o, EventArgs e) =>
            {
                // Reusing the download needs all three conditions: the status is Downloaded, the
                // file is still on disk, and its version equals the available version. Otherwise
                // the flow fetches a new download link.
                if(AppDownloadStatus == AppDownloadStatus.Downloaded && File.Exists(m_appDetails.DownloadedFileName) && m_appDetails.AvailableVersionIsDownloaded())
                {
                    // If latest app file is already downloaded let the user know of the changes and skip the actual downloads.
                    Events.Controller.AppDownloadComplete?.Invoke(this, new Events.AppDownloadStatus { IsDownloadComplete = true });
                    AppInstallStatus = AppInstallStatus.Initiated;
                    InstallApp();
                }
                else
                {
                    AppDownloadStatus = AppDownloadStatus.Initiated;
                    GetLatestAppDownloadLink();
                }
            };
        }
        #endregion

        #region Public methods
        public string GetInstalledAppVersion()
        {
            return m_appDetails.InstalledAppVersion;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Resets both status fields and the release data; it is called only after a finished
        /// upgrade is detected.
        /// </summary>
        private void Reset()
        {
            AppDownloadStatus = AppDownloadStatus.None;
            AppInstallStatus = AppInstallStatus.None;
            m_appDetails.Reset();
        }

        private void UpdatePreferenceFile()
        {
            // Newtonsoft serializes every public AppDetails field except those marked JsonIgnore,
            // so durations and size are saved but the installed version and date always come from
            // the running build.
            var appDetailsStr = JsonConvert.SerializeObject(m_appDetails);
            Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.AppDetails, appDetailsStr);
        }

        /// <summary>
        /// Check for new app update complete.
        /// isUserInitiated = true if the update check is user initiated such as by clicking the [Check now] button,
        ///                 = false if it is automated, e.g. by clicking the [Refersh] in left navigation.
        /// </summary>
        private void AppCheckUpdateComplete(bool isSuccess, string errorMessage, string errorType, bool isUserInitiated)
        {
            Globals.mainThreadQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
            {
                Events.UpdateCheckErrorType updateCheckErrorType = Events.UpdateCheckErrorType.None;

                if(!isSuccess)
                {
                    AvailableReleaseVersion = "";
                    AvailableReleaseDate = "";
                    m_appDetails.NewAppUpdateAvailable = false;
                    Enum.TryParse<Events.UpdateCheckErrorType>(errorType, out updateCheckErrorType);
                }
                else
                {
                    // The decision compares release dates, not version strings: an installed date
                    // earlier than the available date means an update is available.
                    if(m_appDetails.IsUpdateAvailable())
                    {
                        AvailableReleaseVersion = m_appDetails.AvailableAppVersion;
                        AvailableReleaseDate = m_appDetails.AvailableDateString();
                        m_appDetails.NewAppUpdateAvailable = true;

                        // If the version is already downloaded since the last app open, change the update button to "Install".
                        if(m_appDetails.AvailableVersionIsDownloaded())
                        {
                            AppDownloadStatus = AppDownloadStatus.Downloaded;
                        }
                        else
                        {
                            AppDownloadStatus = AppDownloadStatus.None;
                        }
                    }
                    else
                    {
                        AvailableReleaseVersion = "";
                        AvailableReleaseDate = "";
                        m_appDetails.NewAppUpdateAvailable = false;
                    }
                }

                // Record last checked date.
                LastChecked = DateTime.Now;

                // Post this event to let all UI portions and other handles know.
                Events.Controller.AppCheckUpdateComplete?.Invoke(this, new Events.UpdateAppArgs
                {
                    IsNewAppAvailable = m_appDetails.NewAppUpdateAvailable,
                    IsSuccess = isSuccess,
                    ErrorMessage = errorMessage,
                    ErrorType = updateCheckErrorType,
                    IsUserInitiated = isUserInitiated
                });
            });
        }

        /// <summary>
        /// Returns at once; the result arrives only through QueryQPMForAvailableAppComplete, raised
        /// from the background task.
        /// </summary>
        private void GetLatestAppRelease(bool sendTelemetry = true)
        {
            Task.Run(async () => { await GetLatestAppReleaseAsync(sendTelemetry); });
        }
        private async Task GetLatestAppReleaseAsync(bool sendTelemetry = true)
        {
            Events.AppInfoArgs appInfo = new Events.AppInfoArgs();
            appInfo.IsSuccess = false;

            // The branch name and the choice of authenticated API are read from QPMApiClient on
            // every check.
            string releaseBranchName = QPMApiClient.GetAppBranchName();
            var useAuthAPIForApp = QPMApiClient.ShouldUseAuthAPIForApp();
            (
                bool isSuccess,
                string date,
                string version,
                string branch,
                TimeSpan timeToQuery,
                string errorMessage,
                string errorType
            )
            = await QPMApiClient.GetLatestReleaseAsync("8c27a76d-bac2-11f0-ae67-064291a33d05", releaseBranchName, useAuthAPIForApp);

            // On failure, appInfo keeps IsSuccess false and carries QPM's error message and type
            // for the UI to show.
            if(isSuccess)
            {
                Logger.Get.Info($"Successfully got latest release info for SCP. Branch: {branch}; Date: {date}; Version: {version}");

                appInfo.AppDate = date;
                appInfo.AppVersion = version;
                appInfo.AppBranch = branch;
                appInfo.IsSuccess = true;
                appInfo.ErrorMessage = string.Empty;
                appInfo.ErrorType = string.Empty;
            }
            else
            {
                Logger.Get.Error("Unable to get app info from QPM.");

                appInfo.ErrorMessage = errorMessage;
                appInfo.ErrorType = errorType;
            }

            // The query duration is recorded whether or not the query succeeded.
            m_appDetails.CheckForUpdateQueryDuration = timeToQuery;

            // The event is raised synchronously on this background task, so the handler in the
            // constructor finishes before the telemetry event is raised.
            Events.Controller.QueryQPMForAvailableAppComplete?.Invoke(this, appInfo);
            if(sendTelemetry)
            {
                Events.Controller.SendTelemetryQueryQPMAvailableAppComplete.Invoke(this, appInfo);
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper; both success and failure come back through
        /// LatestAppDownloadFromQPMComplete.
        /// </summary>
        private void GetLatestAppDownloadLink()
        {
            Task.Run(async () => { await GetLatestAppDownloadLinkAsync(); });
        }
        private async Task GetLatestAppDownloadLinkAsync()
        {
            var useAuthAPIForApp = QPMApiClient.ShouldUseAuthAPIForApp();
            // Asks for the URL of AvailableAppVersion, so a successful check must have set it
            // first.
            m_appDownloadURL = await QPMApiClient.GetDownloadUrlAsync("8c27a76d-bac2-11f0-ae67-064291a33d05", m_appDetails.AvailableAppVersion, useAuthAPIForApp);
            if(!string.IsNullOrEmpty(m_appDownloadURL))
            {
                Logger.Get.Info("Successfully got the app download URL.");
                await DownloadLatestAppAsync(m_appDownloadURL);
            }
            else
            {
                Logger.Get.Error("Unable to get the app download URL from QPM.");
                // A missing URL is reported through the same event as a failed download, so the
                // handler resets the status to None and shows the failure dialog.
                Events.Controller.LatestAppDownloadFromQPMComplete?.Invoke(this, new Events.AppDownloadStatus { IsDownloadComplete = false });
            }
        }

        private async Task DownloadLatestAppAsync(string Url)
        {
            Events.AppDownloadStatus downloadStatus = new Events.AppDownloadStatus();
            downloadStatus.IsDownloadComplete = false;
            // Set on the background thread while the package transfers; Initiated was already set
            // by the click handler.
            AppDownloadStatus = AppDownloadStatus.Downloading;

            // The file name is built from the available version; for example, version 1.2 gives a
            // name ending in -1.2.zip inside m_downloadLocation.
            string destinationFileName = $"Snapdragon-Control-Panel-{m_appDetails.AvailableAppVersion}.zip";
            (bool downloadSuccess, string downloadFilePath, long downloadSize, TimeSpan downloadDuration) = await QPMApiClient.DownloadPackageAsync(Url, m_downloadLocation, destinationFileName);
            if(downloadSuccess)
            {
                downloadStatus.IsDownloadComplete = true;
                downloadStatus.Version = m_appDetails.AvailableAppVersion;
                downloadStatus.DownloadedFileName = downloadFilePath;
                m_appDetails.DownloadedAppSizeInBytes = downloadSize;
            }

            // The duration is stored even when the download fails, but the size is stored only on
            // success.
            m_appDetails.AppDownloadDuration = downloadDuration;
            Events.Controller.LatestAppDownloadFromQPMComplete?.Invoke(this, downloadStatus);
        }

        /// <summary>
        /// Fire-and-forget wrapper; the result comes back through LatestAppInstallComplete.
        /// </summary>
        private void InstallApp()
        {
            Task.Run(async () => { await InstallAppAsync(); });
        }
        private async Task InstallAppAsync()
        {
            Events.AppInstallStatus status = new Events.AppInstallStatus();
            status.IsInstallSuccess = false;
            var installStopwatch = Stopwatch.StartNew();

            // Installation process.
            try
            {
                // Extracts into the same temp folder and overwrites existing files, so a repeated
                // install of the same version replaces the earlier extraction.
                System.IO.Compression.ZipFile.ExtractToDirectory(m_appDetails.DownloadedFileName, m_downloadLocation, true);
            }
            catch(Exception ex)
            {
                Logger.Get.Error("Error unzipping the app installer: {0}", ex.Message);

                // Installation will not progress so clean up
                m_appDetails.DeleteDownloadedFile();
                // An unzip failure reports failure straight away and skips the PowerShell step.
                Events.Controller.LatestAppInstallComplete?.Invoke(this, status);
                return;
            }

            try
            {
                // Expects the zip to hold a folder named after the version that contains an ARM64
                // msix, also named with the version.
                string appInstallerPath = Path.Combine(m_downloadLocation, m_appDetails.AvailableAppVersion, $"SnapdragonControlPanel_{m_appDetails.AvailableAppVersion}_ARM64.msix");
                // Wraps the path as a PowerShell single-quoted literal, where an embedded quote is
                // written twice; for example, a path O'x becomes 'O''x'.
                string quotedInstallerPath = "'" + appInstallerPath.Replace("'", "''") + "'";

                // Runs hidden with redirected streams. The script exits 0 when Add-AppxPackage
                // succeeds and 1 from its catch block, and -ErrorAction Stop makes a failure
                // terminating so that the catch block runs.
                ProcessStartInfo psi = new()
                {
                    WorkingDirectory = Path.GetDirectoryName(appInstallerPath),
                    FileName = "powershell.exe",
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    Arguments = $"try {{ Add-AppxPackage -Path {quotedInstallerPath} -ForceApplicationShutdown -ErrorAction Stop; Start-Sleep -seconds 5; start SnapdragonControlPanel; exit 0 }} catch {{ Write-Error $_.Exception.Message; exit 1 }}"
                };

                // Saves state before starting the installer, because -ForceApplicationShutdown may
                // end this process before the window-closed handler can save it.
                UpdatePreferenceFile();

                using Process installProcess = Process.Start(psi)!;
                // Installing is set only after Process.Start returns.
                AppInstallStatus = AppInstallStatus.Installing;
                await installProcess.WaitForExitAsync();

                if(installProcess.ExitCode == 0)
                {
                    status.IsInstallSuccess = true;
                    Logger.Get.Info($"Snapdragon Control Panel v{m_appDetails.AvailableAppVersion} installation successful.");
                }
                else
                {
                    Logger.Get.Error($"Snapdragon Control Panel v{m_appDetails.AvailableAppVersion} installation failed with error code {installProcess.ExitCode}");

                    // Output is read only after exit, and only on failure, to add PowerShell's
                    // messages to the log.
                    string stdout = await installProcess.StandardOutput.ReadToEndAsync();
                    if(!String.IsNullOrWhiteSpace(stdout))
                    {
                        Logger.Get.Error("Installation stdout: {0}", stdout);
                    }

                    string stderr = await installProcess.StandardError.ReadToEndAsync();
                    if(!String.IsNullOrWhiteSpace(stderr))
                    {
                        Logger.Get.Error("Installation stderr: {0}", stderr);
                    }
                }
            }
            catch(Exception ex)
            {
                // Exceptions from building the path or starting the process leave IsInstallSuccess
                // false, so cleanup below still runs.
                Logger.Get.Error("Snapdragon Control Panel installation failed: {0}", ex.Message);
            }

            installStopwatch.Stop();
            m_appDetails.AppInstallDuration = installStopwatch.Elapsed;

            // Delete the downloaded installer if app install fails.
            if(!status.IsInstallSuccess)
            {
                // Besides the file, this also clears the downloaded version and the status, so the
                // next update click downloads the package again.
                Logger.Get.Info($"Snapdragon Control Panel installation failed. Cleaning up downloaded installer '{m_appDetails.DownloadedFileName}'.");
                m_appDetails.DeleteDownloadedFile();
                m_appDetails.DownloadedAppVersion = "";
                AppDownloadStatus = AppDownloadStatus.None;
            }

            // Raised on success too, but the constructor's handler acts only on failure.
            Events.Controller.LatestAppInstallComplete?.Invoke(this, status);
        }
        #endregion

        #region Public events
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string property)
        {
            // Raised on the caller's thread; setters called from background tasks raise it there.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion

        public string CheckForUpdateQueryDurationString()
        {
            // Formats hours, minutes, seconds and milliseconds with a colon before the
            // milliseconds; whole days are dropped. For example, 1.5 seconds gives "00:00:01:500".
            return $"{m_appDetails.CheckForUpdateQueryDuration.Hours:D2}:{m_appDetails.CheckForUpdateQueryDuration.Minutes:D2}:{m_appDetails.CheckForUpdateQueryDuration.Seconds:D2}:{m_appDetails.CheckForUpdateQueryDuration.Milliseconds:D3}";
        }

        public string AppDownloadDurationString()
        {
            return $"{m_appDetails.AppDownloadDuration.Hours:D2}:{m_appDetails.AppDownloadDuration.Minutes:D2}:{m_appDetails.AppDownloadDuration.Seconds:D2}:{m_appDetails.AppDownloadDuration.Milliseconds:D3}";
        }

        public string AppInstallDurationString()
        {
            return $"{m_appDetails.AppInstallDuration.Hours:D2}:{m_appDetails.AppInstallDuration.Minutes:D2}:{m_appDetails.AppInstallDuration.Seconds:D2}:{m_appDetails.AppInstallDuration.Milliseconds:D3}";
        }

        /// <summary>
        /// Divides the byte count by 1024 and keeps two decimals; for example, 2048000 bytes gives
        /// "2000.00 KB".
        /// </summary>
        public string DownloadedAppSizeString()
        {
            return (m_appDetails.DownloadedAppSizeInBytes / 1024d).ToString("F2") + " KB";
        }

        public bool IsAppDownloadSuccess()
        {
            // True only after a successful download, including one restored as Downloaded by a
            // later update check.
            return AppDownloadStatus == AppDownloadStatus.Downloaded ? true : false;
        }

        /// <summary>
        /// Holds release data in plain public fields so Newtonsoft can round-trip it through user
        /// preferences.
        /// </summary>
        private class AppDetails
        {
            // UI display values.
            public bool NewAppUpdateAvailable = false;

            // Ignored from being serialized.
            [JsonIgnore]
            public DateTime InstalledAppReleaseDate = new DateTime(2026, 7, 2);

            /// <summary>
            /// DateTime's default means no release is known yet. Any installed date is later than
            /// it, so IsUpdateAvailable returns false.
            /// </summary>
            public DateTime AvailableAppReleaseDate = new DateTime();

            [JsonIgnore]
            public string InstalledAppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            public string AvailableAppVersion = "";

            public string AvailableAppBranch = "";
            /// <summary>
            /// Compared with AvailableAppVersion to decide whether the downloaded zip can be
            /// reused.
            /// </summary>
            public string DownloadedAppVersion = "";
            public string DownloadedFileName = "";
            /// <summary>
            /// Only copied from saved preferences and cleared by Reset within this code.
            /// </summary>
            public string AvailableAppVersionQPMFormat = "";
            /// <summary>
            /// These durations and the size feed the formatting methods of the outer class.
            /// </summary>
            public TimeSpan CheckForUpdateQueryDuration = TimeSpan.Zero;

            public TimeSpan AppDownloadDuration = TimeSpan.Zero;
            public TimeSpan AppInstallDuration = TimeSpan.Zero;
            public long DownloadedAppSizeInBytes = 0L;

            /// <summary>
            /// Deletes the file first, because DeleteDownloadedFile clears the DownloadedFileName
            /// it needs. The installed version and date are left as they are.
            /// </summary>
            public void Reset()
            {
                DeleteDownloadedFile();

                NewAppUpdateAvailable = false;
                DownloadedAppVersion = "";
                AvailableAppReleaseDate = new DateTime();
                AvailableAppVersion = "";
                AvailableAppBranch = "";
                AvailableAppVersionQPMFormat = "";

                CheckForUpdateQueryDuration = TimeSpan.Zero;
                AppDownloadDuration = TimeSpan.Zero;
                AppInstallDuration = TimeSpan.Zero;
                DownloadedAppSizeInBytes = 0L;
            }

            public void DeleteDownloadedFile()
            {
                // An empty name skips deletion; a failed delete is only logged as a warning.
                if(!string.IsNullOrEmpty(DownloadedFileName))
                {
                    try
                    {
                        if(File.Exists(DownloadedFileName))
                        {
                            File.Delete(DownloadedFileName);
                        }
                    }
                    catch(Exception)
                    {
                        Logger.Get.Warning($"Deleting file '{DownloadedFileName}' failed.");
                    }
                }
                // The name is cleared even when the delete failed, so a file left on disk is no
                // longer tracked.
                DownloadedFileName = "";
            }

            public bool AppIsCurrent()
            {
                // Ordinal string equality; a version formatted differently never matches.
                return (InstalledAppVersion == AvailableAppVersion);
            }

            public bool AvailableVersionIsDownloaded()
            {
                // If both versions are empty strings, this also returns true.
                return (AvailableAppVersion == DownloadedAppVersion);
            }

            public bool IsUpdateAvailable()
            {
                return DateTime.Compare(InstalledAppReleaseDate, AvailableAppReleaseDate) < 0;
            }

            public void ParseAvailableAppDate(string date)
            {
                // The date string is parsed by QPMApiClient, and the result drives
                // IsUpdateAvailable.
                AvailableAppReleaseDate = QPMApiClient.ParseReleaseDateStr(date);
            }

            public string CurrentDateString()
            {
                // ToShortDateString follows the current culture, so the displayed text differs
                // between locales.
                return InstalledAppReleaseDate.ToShortDateString();
            }

            public string AvailableDateString()
            {
                return AvailableAppReleaseDate.ToShortDateString();
            }
        }
    }
}
