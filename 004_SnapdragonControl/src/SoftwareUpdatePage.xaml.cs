namespace SnapdragonControl
{
    using Events;
    using System;
    using System.Linq;
    using Microsoft.UI;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Navigation;
    using Windows.Foundation;
    using Windows.Foundation.Collections;

    /// <summary>
    /// A page providing controls to check for software and driver updates.
    /// </summary>
    public sealed partial class SoftwareUpdatePage : Page
    {
        /// <summary>
        /// At most one of a section's Update, Downloading and Installing buttons is shown. These
        /// fields hold that button, or null for none, and the matching Update*Visibility method
        /// applies it. Each field must hold one of its own section's three buttons or null.
        /// </summary>
        private Button m_appVisibleButton;
        private Button m_gpuDriverVisibleButton;
        private Button m_npuDriverVisibleButton;
        private EventHandler m_installedDriverVersionAvailable;

        /// <summary>
        /// Initialize and event subscribe of SoftwareUpdatePage.
        /// </summary>
        public SoftwareUpdatePage()
        {
            this.InitializeComponent();

            // Unsubscribe from events when page is unloaded
            Unloaded += OnUnloaded;

            // Each handler added here has a matching removal in OnUnloaded. Keep the two lists in
            // step, or an unloaded page keeps receiving update events.
            Controller.DriverCheckUpdateComplete += GPUDriverCheckUpdateComplete;
            Controller.DriverDownloadComplete += GPUDriverDownloadComplete;
            Controller.DriverInstallComplete += GPUDriverInstallComplete;
            Controller.AppCheckUpdateComplete += AppCheckUpdateComplete;
            Controller.AppDownloadComplete += AppDownloadComplete;
            Controller.AppInstallComplete += AppInstallComplete;
            Controller.NPUDriverCheckUpdateComplete += NPUDriverCheckUpdateComplete;
            Controller.NPUDriverDownloadComplete += NPUDriverDownloadComplete;
            Controller.NPUDriverInstallComplete += NPUDriverInstallComplete;

            // Check buttons start shown and progress bars hidden, so a check still running from an
            // earlier visit is not shown as in progress.
            GPUDriverCheckUpdate.Visibility = Visibility.Visible;
            GPUCheckUpdateProgress.Visibility = Visibility.Collapsed;

            AppCheckUpdate.Visibility = Visibility.Visible;
            CheckAppUpdateProgress.Visibility = Visibility.Collapsed;

            // Update last checked status text
            UpdateAppLastCheckedText();
            // These read the models once. Each check-complete handler refreshes its own section;
            // the download and install handlers leave badges and text alone.
            UpdateGPUDriverLastCheckedText();
            UpdateNPUDriverLastCheckedText();

            // Update badge visibility based on update availability
            UpdateAppBadgeVisibility();
            UpdateGPUDriverBadgeVisibility();
            UpdateNPUDriverBadgeVisibility();

            // NPU Driver section
            NPUEarlyReleaseToggle.IsOn = Models.Manager.NPUDriverUpdateModel.CheckEarlyReleaseDrivers;
            NPUDriverCheckUpdate.Visibility = Visibility.Visible;
            NPUCheckUpdateProgress.Visibility = Visibility.Collapsed;

            // The action button is rebuilt from the model so a page opened mid-update shows the
            // right step. Initiated counts as Downloading, and the check stays disabled.
            if (Models.Manager.NPUDriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.Downloading ||
                Models.Manager.NPUDriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.Initiated)
            {
                NPUDriverCheckUpdate.IsEnabled = false;
                m_npuDriverVisibleButton = NPUDriverDownloading;
            }
            else if (Models.Manager.NPUDriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.Downloaded)
            {
                // Downloaded and Installed shows no action button. The check is enabled only when
                // the installed driver version is non-empty.
                if (Models.Manager.NPUDriverUpdateModel.DriverInstallStatus == DriverInstallStatus.Installed)
                {
                    m_npuDriverVisibleButton = null;
                    NPUDriverCheckUpdate.Visibility = Visibility.Visible;

                    if (string.IsNullOrEmpty(Models.Manager.NPUDriverUpdateModel.GetInstalledDriverVersion()))
                    {
                        NPUDriverCheckUpdate.IsEnabled = false;
                    }
                    else
                    {
                        NPUDriverCheckUpdate.IsEnabled = true;
                    }
                }
                else if (Models.Manager.NPUDriverUpdateModel.DriverInstallStatus == DriverInstallStatus.Installing ||
                    Models.Manager.NPUDriverUpdateModel.DriverInstallStatus == DriverInstallStatus.Initiated)
                {
                    // Installing or Initiated shows Installing and keeps the check disabled until
                    // NPUDriverInstallComplete.
                    m_npuDriverVisibleButton = NPUDriverInstalling;
                    NPUDriverCheckUpdate.Visibility = Visibility.Visible;
                    NPUDriverCheckUpdate.IsEnabled = false;
                }
                else
                {
                    // Downloaded with any other install status offers Update again, with the same
                    // installed-version test on the check button.
                    m_npuDriverVisibleButton = NPUDriverUpdate;
                    NPUDriverCheckUpdate.Visibility = Visibility.Visible;

                    if (string.IsNullOrEmpty(Models.Manager.NPUDriverUpdateModel.GetInstalledDriverVersion()))
                    {
                        NPUDriverCheckUpdate.IsEnabled = false;
                    }
                    else
                    {
                        NPUDriverCheckUpdate.IsEnabled = true;
                    }
                }
            }
            else if (Models.Manager.NPUDriverUpdateModel.DriverUpdateAvailable)
            {
                // Not downloaded but an update is known: Update is offered, and the check button
                // keeps its current state.
                m_npuDriverVisibleButton = NPUDriverUpdate;
                NPUDriverUpdate.IsEnabled = true;
            }
            else
            {
                m_npuDriverVisibleButton = null;
            }
            UpdateNPUDriverVisibility();

            // GPU Driver section
            GPUEarlyReleaseToggle.IsOn = Models.Manager.DriverUpdateModel.CheckEarlyReleaseDrivers;

            // Same rules as the NPU section above. Here an empty installed version is looked at
            // again by the InstalledDriverVersionAvailable handler at the end of the constructor.
            if (Models.Manager.DriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.Downloading ||
                Models.Manager.DriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.Initiated)
            {
                GPUDriverCheckUpdate.IsEnabled = false;
                m_gpuDriverVisibleButton = GPUDriverDownloading;
            }
            else if (Models.Manager.DriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.Downloaded)
            {
                if (Models.Manager.DriverUpdateModel.DriverInstallStatus == DriverInstallStatus.Installed)
                {
                    m_gpuDriverVisibleButton = null;
                    GPUDriverCheckUpdate.Visibility = Visibility.Visible;
                    if (string.IsNullOrEmpty(Models.Manager.DriverUpdateModel.GetInstalledDriverVersion()))
                    {
                        GPUDriverCheckUpdate.IsEnabled = false;
                    }
                    else
                    {
                        GPUDriverCheckUpdate.IsEnabled = true;
                    }
                }
                else if (Models.Manager.DriverUpdateModel.DriverInstallStatus == DriverInstallStatus.Installing ||
                    Models.Manager.DriverUpdateModel.DriverInstallStatus == DriverInstallStatus.Initiated)
                {
                    m_gpuDriverVisibleButton = GPUDriverInstalling;
                    GPUDriverCheckUpdate.Visibility = Visibility.Visible;
                    GPUDriverCheckUpdate.IsEnabled = false;
                }
                else
                {
                    m_gpuDriverVisibleButton = GPUDriverUpdate;
                    GPUDriverCheckUpdate.Visibility = Visibility.Visible;

                    if (string.IsNullOrEmpty(Models.Manager.DriverUpdateModel.GetInstalledDriverVersion()))
                    {
                        GPUDriverCheckUpdate.IsEnabled = false;
                    }
                    else
                    {
                        GPUDriverCheckUpdate.IsEnabled = true;
                    }
                }
            }
            else if (Models.Manager.DriverUpdateModel.DriverUpdateAvailable)
            {
                m_gpuDriverVisibleButton = GPUDriverUpdate;
                GPUDriverUpdate.IsEnabled = true;
            }
            else
            {
                m_gpuDriverVisibleButton = null;
            }
            UpdateGPUDriverVisibility();

            // Scp App section
            if (Models.Manager.AppUpdateModel.AppDownloadStatus == AppDownloadStatus.Downloading ||
                Models.Manager.AppUpdateModel.AppDownloadStatus == AppDownloadStatus.Initiated)
            {
                AppCheckUpdate.IsEnabled = false;
                m_appVisibleButton = AppDownloading;
            }
            else if (Models.Manager.AppUpdateModel.AppDownloadStatus == AppDownloadStatus.Downloaded)
            {
                // Unlike the drivers, an installed app update hides the check button altogether.
                // AppInstallComplete shows it again.
                if (Models.Manager.AppUpdateModel.AppInstallStatus == AppInstallStatus.Installed)
                {
                    m_appVisibleButton = null;
                    AppCheckUpdate.Visibility = Visibility.Collapsed;
                }
                else if (Models.Manager.AppUpdateModel.AppInstallStatus == AppInstallStatus.Installing ||
                    Models.Manager.AppUpdateModel.AppInstallStatus == AppInstallStatus.Initiated)
                {
                    m_appVisibleButton = AppInstalling;
                    AppCheckUpdate.Visibility = Visibility.Visible;
                    AppCheckUpdate.IsEnabled = false;
                }
                else
                {
                    // Downloaded but not installed or installing: Update is offered and the check
                    // enabled, with no installed-version test.
                    m_appVisibleButton = AppUpdate;
                    AppCheckUpdate.Visibility = Visibility.Visible;
                    AppCheckUpdate.IsEnabled = true;
                }
            }
            else if (Models.Manager.AppUpdateModel.AppUpdateAvailable)
            {
                m_appVisibleButton = AppUpdate;
                AppUpdate.IsEnabled = true;
            }
            else
            {
                m_appVisibleButton = null;
            }
            UpdateAppVisibility();

            // Re-evaluate the GPU driver check button once the installed driver version is known
            Controller.InstalledDriverVersionAvailable += m_installedDriverVersionAvailable = (object o, EventArgs e) =>
            {
                // Repeats the constructor's GPU branches but sets only the check button; the
                // visible action button is left as it is. Downloaded and Installed enables the
                // check without testing the version string again, since this event means the
                // version is now known. Only the GPU check button is touched here.
                if (Models.Manager.DriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.Downloading ||
                    Models.Manager.DriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.Initiated)
                {
                    GPUDriverCheckUpdate.IsEnabled = false;
                }
                else if (Models.Manager.DriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.Downloaded)
                {
                    if (Models.Manager.DriverUpdateModel.DriverInstallStatus == DriverInstallStatus.Installed)
                    {
                        GPUDriverCheckUpdate.IsEnabled = true;
                    }
                    else if (Models.Manager.DriverUpdateModel.DriverInstallStatus == DriverInstallStatus.Installing ||
                        Models.Manager.DriverUpdateModel.DriverInstallStatus == DriverInstallStatus.Initiated)
                    {
                        GPUDriverCheckUpdate.IsEnabled = false;
                    }
                    else
                    {
                        GPUDriverCheckUpdate.IsEnabled = true;
                    }
                }
                else
                {
                    GPUDriverCheckUpdate.IsEnabled = true;
                }
            };
        }

        /// <summary>
        /// Unsubscribe from events when the page is unloaded.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribe from all events
            Controller.DriverCheckUpdateComplete -= GPUDriverCheckUpdateComplete;
            Controller.DriverDownloadComplete -= GPUDriverDownloadComplete;
            Controller.DriverInstallComplete -= GPUDriverInstallComplete;
            Controller.AppCheckUpdateComplete -= AppCheckUpdateComplete;
            Controller.AppDownloadComplete -= AppDownloadComplete;
            Controller.AppInstallComplete -= AppInstallComplete;
            Controller.NPUDriverCheckUpdateComplete -= NPUDriverCheckUpdateComplete;
            Controller.NPUDriverDownloadComplete -= NPUDriverDownloadComplete;
            Controller.NPUDriverInstallComplete -= NPUDriverInstallComplete;
            Controller.InstalledDriverVersionAvailable -= m_installedDriverVersionAvailable;
        }

        /// <summary>
        /// This event handler will process check for driver completed event. This event is received from the updater.
        /// Update View with update information.
        /// </summary>
        /// <param name="o">An object which contains received update information.</param>
        /// <param name="e">The arguments which contains received update information.</param>
        private void GPUDriverCheckUpdateComplete(object o, UpdateDriverArgs e)
        {
            // Update last checked status text
            UpdateGPUDriverLastCheckedText();

            // Progress is hidden and the check re-enabled before branching, so every outcome,
            // failure included, allows another check.
            GPUCheckUpdateProgress.Visibility = Visibility.Collapsed;
            GPUDriverCheckUpdate.IsEnabled = true;
            if (!e.IsSuccess)
            {
                // Only show error dialog for user-initiated checks
                // Don't show error for unsupported devices on automatic checks
                if (e.IsUserInitiated && e.ErrorType != UpdateCheckErrorType.UnsupportedDevice)
                {
                    ShowUserFriendlyErrorMessage(e.ErrorType, e.ErrorMessage, "GPU driver");
                }
                // A failed check hides whichever action button was showing, even one offered by an
                // earlier check.
                m_gpuDriverVisibleButton = null;
            }
            else
            {
                if (e.IsNewDriverAvailable == true)
                {
                    // A new driver whose download status is Downloaded or NotFound gets the Update
                    // button. Any other status, such as Downloading or Initiated, is shown as
                    // Downloading.
                    if (Models.Manager.DriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.Downloaded ||
                        Models.Manager.DriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.NotFound)
                    {
                        m_gpuDriverVisibleButton = GPUDriverUpdate;
                        GPUDriverUpdate.IsEnabled = true;
                    }
                    else
                    {
                        m_gpuDriverVisibleButton = GPUDriverDownloading;
                    }
                }
                else
                {
                    m_gpuDriverVisibleButton = null;
                }
            }
            UpdateGPUDriverVisibility();
            
            // Update badge visibility after check completes
            UpdateGPUDriverBadgeVisibility();
        }

        /// <summary>
        /// This event handler will process GPU driver download completed event.
        /// </summary>
        private void GPUDriverDownloadComplete(object o, DriverDownloadStatusArgs e)
        {
            // A finished download moves straight to Installing and the check stays disabled. A
            // failed download offers Update again and re-enables both buttons.
            if (e.IsDownloadComplete)
            {
                m_gpuDriverVisibleButton = GPUDriverInstalling;
            }
            else
            {
                m_gpuDriverVisibleButton = GPUDriverUpdate;
                GPUDriverUpdate.IsEnabled = true;
                GPUDriverCheckUpdate.IsEnabled = true;
            }
            UpdateGPUDriverVisibility();
        }

        /// <summary>
        /// This event handler will process GPU driver install completed event.
        /// </summary>
        private void GPUDriverInstallComplete(object o, DriverInstallStatusArgs e)
        {
            // Either outcome re-enables and shows the check button. A failure offers Update again
            // so the install can be retried.
            if (e.IsInstallSuccess)
            {
                m_gpuDriverVisibleButton = null;
            }
            else
            {
                m_gpuDriverVisibleButton = GPUDriverUpdate;
            }
            GPUDriverCheckUpdate.IsEnabled = true;
            GPUDriverCheckUpdate.Visibility = Visibility.Visible;
            UpdateGPUDriverVisibility();
        }

        /// <summary>
        /// Event handler for check driver update.
        /// This will set the button as disabled and fire check for driver event.
        /// </summary>
        /// <param name="o">Reference to the view object.</param>
        /// <param name="e">An event argument to be processed.</param>
        private void GPUDriverCheckUpdate_Click(object o, RoutedEventArgs e)
        {
            // Disabling the action button along with the check stops a download from starting
            // while a check runs. The button stays visible, and only the Update outcome of the
            // check re-enables it.
            GPUDriverCheckUpdate.IsEnabled = false;

            if (m_gpuDriverVisibleButton != null)
            {
                m_gpuDriverVisibleButton.IsEnabled = false;
            }
            UpdateGPUDriverVisibility();

            GPUCheckUpdateProgress.Visibility = Visibility.Visible;
            // Only GPUDriverCheckUpdateComplete hides the progress bar and re-enables the check,
            // so a check-complete event must follow this one.
            View.DriverCheckUpdateClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event handler for update driver.
        /// This will set the button as disabled and fire update driver.
        /// </summary>
        /// <param name="o">Reference to the view object.</param>
        /// <param name="e">An event argument to be processed.</param>
        private void GPUDriverUpdate_Click(object o, RoutedEventArgs e)
        {
            // Downloading is shown at once, before the updater reports anything. The check stays
            // disabled until a failed download or an install result re-enables it.
            GPUDriverCheckUpdate.IsEnabled = false;

            m_gpuDriverVisibleButton = GPUDriverDownloading;
            UpdateGPUDriverVisibility();

            View.DriverUpdateClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This will change the visibility of the Update GPU driver buttons based on the GPU driver status.
        /// </summary>
        private void UpdateGPUDriverVisibility()
        {
            // All three are collapsed first so that at most one ever shows; a null field leaves
            // the row empty.
            GPUDriverUpdate.Visibility = Visibility.Collapsed;
            GPUDriverInstalling.Visibility = Visibility.Collapsed;
            GPUDriverDownloading.Visibility = Visibility.Collapsed;

            if (m_gpuDriverVisibleButton != null)
            {
                m_gpuDriverVisibleButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Format the last checked time in a user-friendly way.
        /// </summary>
        /// <param name="lastChecked">The DateTime of the last check.</param>
        /// <returns>A formatted string describing how long ago the check occurred.</returns>
        private string FormatLastCheckedTime(DateTime lastChecked)
        {
            // DateTime.MinValue marks a section that has never been checked.
            if (lastChecked == DateTime.MinValue)
            {
                return "never";
            }

            // DateTime.Now is local time, so LastChecked must also be local. A LastChecked in the
            // future gives a negative span, which is under one minute and reads "just now".
            var timeSpan = DateTime.Now - lastChecked;

            if (timeSpan.TotalMinutes < 1)
            {
                return "just now";
            }
            else if (timeSpan.TotalMinutes < 60)
            {
                // Minutes and hours are truncated, not rounded. 1.9 minutes reads "1 minute ago"
                // and 2.0 reads "2 minutes ago". 90 minutes fails the under-60 test, and its 1.5
                // hours reads "1 hour ago".
                return $"{(int)timeSpan.TotalMinutes} minute{((int)timeSpan.TotalMinutes > 1 ? "s" : "")} ago";
            }
            else if (timeSpan.TotalHours < 24)
            {
                return $"{(int)timeSpan.TotalHours} hour{((int)timeSpan.TotalHours > 1 ? "s" : "")} ago";
            }
            else
            {
                // From 24 hours on, an absolute time is shown. This pattern fixes the field order,
                // but the / and : separators and the tt designator come from the current culture.
                return lastChecked.ToString("M/d/yyyy h:mm tt");
            }
        }

        /// <summary>
        /// Update the last checked status text for app updates.
        /// </summary>
        private void UpdateAppLastCheckedText()
        {
            AppLastCheckedTextBlock.Text = "Last checked: " + FormatLastCheckedTime(Models.Manager.AppUpdateModel.LastChecked);
        }

        /// <summary>
        /// Update the last checked status text for GPU driver updates.
        /// </summary>
        private void UpdateGPUDriverLastCheckedText()
        {
            GPUDriverLastCheckedTextBlock.Text = "Last checked: " + FormatLastCheckedTime(Models.Manager.DriverUpdateModel.LastChecked);
        }

        /// <summary>
        /// Update the last checked status text for NPU driver updates.
        /// </summary>
        private void UpdateNPUDriverLastCheckedText()
        {
            NPUDriverLastCheckedTextBlock.Text = "Last checked: " + FormatLastCheckedTime(Models.Manager.NPUDriverUpdateModel.LastChecked);
        }

        /// <summary>
        /// Update badge visibility for app updates.
        /// </summary>
        private void UpdateAppBadgeVisibility()
        {
            // The new-version and up-to-date badges are mutually exclusive. The available version
            // and its date show only when an update exists; the current version always shows.
            if (Models.Manager.AppUpdateModel.AppUpdateAvailable)
            {
                AppNewVersionBadge.Visibility = Visibility.Visible;
                AppUpToDateBadge.Visibility = Visibility.Collapsed;
                AppStatusTextBlock.Visibility = Visibility.Visible;
                AppAvailableReleaseDateTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                AppNewVersionBadge.Visibility = Visibility.Collapsed;
                AppUpToDateBadge.Visibility = Visibility.Visible;
                AppStatusTextBlock.Visibility = Visibility.Collapsed;
                AppAvailableReleaseDateTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Update badge visibility for GPU driver updates.
        /// </summary>
        private void UpdateGPUDriverBadgeVisibility()
        {
            if (Models.Manager.DriverUpdateModel.DriverUpdateAvailable)
            {
                GPUDriverNewVersionBadge.Visibility = Visibility.Visible;
                GPUDriverUpToDateBadge.Visibility = Visibility.Collapsed;
                // Show available release content
                GPUDriverVersionContentTextBlock.Visibility = Visibility.Visible;
                GPUDriverAvailableReleaseDateTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                GPUDriverNewVersionBadge.Visibility = Visibility.Collapsed;
                GPUDriverUpToDateBadge.Visibility = Visibility.Visible;
                // Hide available release content
                GPUDriverVersionContentTextBlock.Visibility = Visibility.Collapsed;
                GPUDriverAvailableReleaseDateTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Update badge visibility for NPU driver updates.
        /// </summary>
        private void UpdateNPUDriverBadgeVisibility()
        {
            if (Models.Manager.NPUDriverUpdateModel.DriverUpdateAvailable)
            {
                NPUDriverNewVersionBadge.Visibility = Visibility.Visible;
                NPUDriverUpToDateBadge.Visibility = Visibility.Collapsed;
                // Show available release content
                NPUDriverVersionContentTextBlock.Visibility = Visibility.Visible;
                NPUDriverAvailableReleaseDateTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                NPUDriverNewVersionBadge.Visibility = Visibility.Collapsed;
                NPUDriverUpToDateBadge.Visibility = Visibility.Visible;
                // Hide available release content
                NPUDriverVersionContentTextBlock.Visibility = Visibility.Collapsed;
                NPUDriverAvailableReleaseDateTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This event handler will process check for App completed event. This event is received from the updater.
        /// Update View with update information.
        /// </summary>
        /// <param name="o">An object which contains received update information.</param>
        /// <param name="e">The arguments which contains received update information.</param>
        private void AppCheckUpdateComplete(object o, UpdateAppArgs e)
        {
            // Update last checked status text
            UpdateAppLastCheckedText();

            CheckAppUpdateProgress.Visibility = Visibility.Collapsed;
            AppCheckUpdate.IsEnabled = true;
            // When user-initiated, app check failures are shown for every error type,
            // UnsupportedDevice included, unlike the driver checks.
            if (!e.IsSuccess)
            {
                // Only show error dialog for user-initiated checks
                if (e.IsUserInitiated)
                {
                    ShowUserFriendlyErrorMessage(e.ErrorType, e.ErrorMessage, "app");
                }
                m_appVisibleButton = null;
            }
            else
            {
                if (e.IsNewAppAvailable == true)
                {
                    // Same rule as the driver checks: Downloaded or NotFound offers Update, any
                    // other status shows Downloading.
                    if (Models.Manager.AppUpdateModel.AppDownloadStatus == AppDownloadStatus.Downloaded ||
                        Models.Manager.AppUpdateModel.AppDownloadStatus == AppDownloadStatus.NotFound)
                    {
                        m_appVisibleButton = AppUpdate;
                        AppUpdate.IsEnabled = true;
                    }
                    else
                    {
                        m_appVisibleButton = AppDownloading;
                    }
                }
                else
                {
                    m_appVisibleButton = null;
                }
            }
            UpdateAppVisibility();
            
            // Update badge visibility after check completes
            UpdateAppBadgeVisibility();
        }

        /// <summary>
        /// This event handler will process App download completed event.
        /// </summary>
        private void AppDownloadComplete(object o, Events.AppDownloadStatus e)
        {
            if (e.IsDownloadComplete)
            {
                m_appVisibleButton = AppInstalling;
            }
            else
            {
                m_appVisibleButton = AppUpdate;
                AppUpdate.IsEnabled = true;
                AppCheckUpdate.IsEnabled = true;
            }
            UpdateAppVisibility();
        }

        /// <summary>
        /// This event handler will process App install completed event.
        /// </summary>
        private void AppInstallComplete(object o, Events.AppInstallStatus e)
        {
            if (e.IsInstallSuccess)
            {
                m_appVisibleButton = null;
            }
            else
            {
                m_appVisibleButton = AppUpdate;
            }
            AppCheckUpdate.IsEnabled = true;
            AppCheckUpdate.Visibility = Visibility.Visible;
            UpdateAppVisibility();
        }

        /// <summary>
        /// Event handler for check app update.
        /// This will set the button as disabled and fire check for app event.
        /// </summary>
        /// <param name="o">Reference to the view object.</param>
        /// <param name="e">An event argument to be processed.</param>
        private void AppCheckUpdate_Click(object o, RoutedEventArgs e)
        {
            AppCheckUpdate.IsEnabled = false;

            // Unlike the driver checks, the app check hides the action button outright, and
            // AppCheckUpdateComplete picks one afresh.
            m_appVisibleButton = null;
            UpdateAppVisibility();

            CheckAppUpdateProgress.Visibility = Visibility.Visible;
            View.AppCheckUpdateClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event handler for update app.
        /// This will set the button as disabled and fire update app.
        /// </summary>
        /// <param name="o">Reference to the view object.</param>
        /// <param name="e">An event argument to be processed.</param>
        private void AppUpdate_Click(object o, RoutedEventArgs e)
        {
            AppCheckUpdate.IsEnabled = false;

            // Downloading is shown before the updater reports. The check stays disabled until a
            // failed download or an install result re-enables it.
            m_appVisibleButton = AppDownloading;
            UpdateAppVisibility();

            View.AppUpdateClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This will change the visibility of the Update SCP App buttons based on the App status.
        /// </summary>
        private void UpdateAppVisibility()
        {
            AppUpdate.Visibility = Visibility.Collapsed;
            AppInstalling.Visibility = Visibility.Collapsed;
            AppDownloading.Visibility = Visibility.Collapsed;

            if (m_appVisibleButton != null)
            {
                m_appVisibleButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// This event handler will process check for NPU driver completed event. This event is received from the updater.
        /// Update View with update information.
        /// </summary>
        /// <param name="o">An object which contains received update information.</param>
        /// <param name="e">The arguments which contains received update information.</param>
        private void NPUDriverCheckUpdateComplete(object o, UpdateDriverArgs e)
        {
            // Update last checked status text
            UpdateNPUDriverLastCheckedText();

            // Same rules as GPUDriverCheckUpdateComplete, read from NPUDriverUpdateModel.
            NPUCheckUpdateProgress.Visibility = Visibility.Collapsed;
            NPUDriverCheckUpdate.IsEnabled = true;
            if (!e.IsSuccess)
            {
                // Only show error dialog for user-initiated checks
                // Don't show error for unsupported devices on automatic checks
                if (e.IsUserInitiated && e.ErrorType != UpdateCheckErrorType.UnsupportedDevice)
                {
                    ShowUserFriendlyErrorMessage(e.ErrorType, e.ErrorMessage, "NPU driver");
                }
                m_npuDriverVisibleButton = null;
            }
            else
            {
                if (e.IsNewDriverAvailable == true)
                {
                    if (Models.Manager.NPUDriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.Downloaded ||
                        Models.Manager.NPUDriverUpdateModel.DriverDownloadStatus == DriverDownloadStatus.NotFound)
                    {
                        m_npuDriverVisibleButton = NPUDriverUpdate;
                        NPUDriverUpdate.IsEnabled = true;
                    }
                    else
                    {
                        m_npuDriverVisibleButton = NPUDriverDownloading;
                    }
                }
                else
                {
                    m_npuDriverVisibleButton = null;
                }
            }
            UpdateNPUDriverVisibility();
            
            // Update badge visibility after check completes
            UpdateNPUDriverBadgeVisibility();
        }

        /// <summary>
        /// This event handler will process NPU driver download completed event.
        /// </summary>
        private void NPUDriverDownloadComplete(object o, DriverDownloadStatusArgs e)
        {
            // Same rules as GPUDriverDownloadComplete.
            if (e.IsDownloadComplete)
            {
                m_npuDriverVisibleButton = NPUDriverInstalling;
            }
            else
            {
                m_npuDriverVisibleButton = NPUDriverUpdate;
                NPUDriverUpdate.IsEnabled = true;
                NPUDriverCheckUpdate.IsEnabled = true;
            }
            UpdateNPUDriverVisibility();
        }

        /// <summary>
        /// This event handler will process NPU driver install completed event.
        /// </summary>
        private void NPUDriverInstallComplete(object o, DriverInstallStatusArgs e)
        {
            // Same rules as GPUDriverInstallComplete.
            if (e.IsInstallSuccess)
            {
                m_npuDriverVisibleButton = null;
            }
            else
            {
                m_npuDriverVisibleButton = NPUDriverUpdate;
            }
            NPUDriverCheckUpdate.IsEnabled = true;
            NPUDriverCheckUpdate.Visibility = Visibility.Visible;
            UpdateNPUDriverVisibility();
        }

        /// <summary>
        /// Event handler for check NPU driver update.
        /// This will set the button as disabled and fire check for driver event.
        /// </summary>
        /// <param name="o">Reference to the view object.</param>
        /// <param name="e">An event argument to be processed.</param>
        private void NPUDriverCheckUpdate_Click(object o, RoutedEventArgs e)
        {
            NPUDriverCheckUpdate.IsEnabled = false;

            // As in the GPU check, the action button is disabled but left visible.
            if (m_npuDriverVisibleButton != null)
            {
                m_npuDriverVisibleButton.IsEnabled = false;
            }
            UpdateNPUDriverVisibility();

            NPUCheckUpdateProgress.Visibility = Visibility.Visible;
            View.NPUDriverCheckUpdateClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event handler for update NPU driver.
        /// This will set the button as disabled and fire update driver.
        /// </summary>
        /// <param name="o">Reference to the view object.</param>
        /// <param name="e">An event argument to be processed.</param>
        private void NPUDriverUpdate_Click(object o, RoutedEventArgs e)
        {
            NPUDriverCheckUpdate.IsEnabled = false;

            // Downloading is shown before the updater reports. The check stays disabled until a
            // failed download or an install result re-enables it.
            m_npuDriverVisibleButton = NPUDriverDownloading;
            UpdateNPUDriverVisibility();

            View.NPUDriverUpdateClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This will change the visibility of the Update NPU driver buttons based on the NPU driver status.
        /// </summary>
        private void UpdateNPUDriverVisibility()
        {
            NPUDriverUpdate.Visibility = Visibility.Collapsed;
            NPUDriverInstalling.Visibility = Visibility.Collapsed;
            NPUDriverDownloading.Visibility = Visibility.Collapsed;

            if (m_npuDriverVisibleButton != null)
            {
                m_npuDriverVisibleButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// This event handler will process included early release toggle for GPU driver.
        /// </summary>
        /// <param name="sender">Ref to the View</param>
        /// <param name="e">Routed Event Args</param>
        private void GPUEarlyReleaseToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleSwitch toggle)
            {
                // Setting IsOn from code also raises Toggled, so the constructor's assignment from
                // CheckEarlyReleaseDrivers sends this event whenever it changes the switch. Name
                // and value are the Strings constants, so the SettingChanged handler must compare
                // against those same constants.
                bool isOn = toggle.IsOn;

                // Fire an event with the toggle's state
                View.SettingChanged?.Invoke(this, new SettingArgs
                {
                    Name = Strings.INCLUDE_EARLY_RELEASE_GPU_DRIVER,
                    Value = isOn ? Strings.YES : Strings.NO,
                    Type = ComboSetting.SettingType.UserPreference
                });
            }
        }

        /// <summary>
        /// This event handler will process included early release toggle for NPU driver.
        /// </summary>
        /// <param name="sender">Ref to the View</param>
        /// <param name="e">Routed Event Args</param>
        private void NPUEarlyReleaseToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleSwitch toggle)
            {
                // Same rules as the GPU toggle, keyed by INCLUDE_EARLY_RELEASE_NPU_DRIVER.
                bool isOn = toggle.IsOn;

                // Fire an event with the toggle's state
                View.SettingChanged?.Invoke(this, new SettingArgs
                {
                    Name = Strings.INCLUDE_EARLY_RELEASE_NPU_DRIVER,
                    Value = isOn ? Strings.YES : Strings.NO,
                    Type = ComboSetting.SettingType.UserPreference
                });
            }
        }

        /// <summary>
        /// Show the user friendly error message in a dialog.
        /// </summary>
        /// <param name="errorType">The type of error that occurred.</param>
        /// <param name="technicalMessage">Technical message that will be included in the dialog.</param>
        private void ShowUserFriendlyErrorMessage(UpdateCheckErrorType errorType, string technicalMessage, string updateType)
        {
            // updateType arrives from the callers as "GPU driver", "NPU driver" or "app". Every
            // branch starts with the same formatted prefix and only the suffix differs.
            string userMessage = string.Empty;

            switch (errorType)
            {
                case UpdateCheckErrorType.NetworkError:
                    // UPDATE_CHECK_FAILED_BASE receives updateType as {0}; a placeholder above {0}
                    // in that string would throw FormatException.
                    userMessage = string.Format(Strings.UPDATE_CHECK_FAILED_BASE, updateType) + Strings.UPDATE_CHECK_NETWORK_ERROR;
                    break;

                case UpdateCheckErrorType.AuthenticationError:
                    userMessage = string.Format(Strings.UPDATE_CHECK_FAILED_BASE, updateType) + Strings.UPDATE_CHECK_AUTH_ERROR;
                    break;

                // Only the app check can reach this case, because both driver handlers filter out
                // UnsupportedDevice before calling here.
                case UpdateCheckErrorType.UnsupportedDevice:
                    userMessage = string.Format(Strings.UPDATE_CHECK_FAILED_BASE, updateType) + Strings.UPDATE_CHECK_UNSUPPORTED_DEVICE;
                    break;

                case UpdateCheckErrorType.ParsingError:
                    userMessage = string.Format(Strings.UPDATE_CHECK_FAILED_BASE, updateType) + Strings.UPDATE_CHECK_PARSING_ERROR;
                    break;

                case UpdateCheckErrorType.UnknownError:
                default:
                    if (!string.IsNullOrEmpty(technicalMessage))
                    {
                        // technicalMessage is passed as a format argument, not as the format
                        // string, so braces inside it print as they are. It is shown only for
                        // UnknownError or an unlisted type, and a null or empty message falls back
                        // to the generic unknown text.
                        userMessage = string.Format(Strings.UPDATE_CHECK_FAILED_BASE, updateType) + string.Format(Strings.UPDATE_CHECK_ERROR_WITH_DETAILS, technicalMessage);
                    }
                    else
                    {
                        userMessage = string.Format(Strings.UPDATE_CHECK_FAILED_BASE, updateType) + Strings.UPDATE_CHECK_UNKNOWN_ERROR;
                    }
                    break;
            }

            // With no subscriber to ShowMessageDialog the message is dropped.
            Controller.ShowMessageDialog?.Invoke(this, new ShowMessageDialogArgs { Content = userMessage });
        }

    }
}
