/*
 * Hosts the app's main window: a navigation pane beside a content frame, and the EULA, analytics,
 * help and message dialogs. The constructor subscribes to Controller and View events, loads the
 * license text, sizes the window, opens the first page and restores the saved pane state. Page
 * navigation goes through NavigatePage, which records the highlighted menu item in
 * selectedMenuItem so that pane actions which are not pages can restore it. Driver, NPU driver and
 * app updates drive both the update badge and the navigation lock, which disables the whole pane
 * while any update runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.System;
using WinRT;
using WinRT.Interop;
using SnapdragonControl;
using SnapdragonControl.Events;
using Windows.Storage;
using Microsoft.Windows.AppLifecycle;
using Microsoft.UI.Dispatching;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.UI.Popups;
using Microsoft.Win32;
using SoftwareUpdateBgTask;

namespace SnapdragonControlPanel
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Current selected menu item
        /// </summary>
        object selectedMenuItem;
        /// <summary>
        /// P/Invoke into user32 that returns the active window handle attached to the calling
        /// thread's message queue.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr GetActiveWindow();
        
        /// <summary>
        /// Recipient, subject and body are built as escaped query-string values for the web compose
        /// links in the feedback handlers.
        /// </summary>
        string SupportEmail = "app-support@feedback.example";
        /// <summary>
        /// Stays empty until the end of the constructor, where the installed app version becomes
        /// available.
        /// </summary>
        string EmailSubject = "";
        /// <summary>
        /// EscapeDataString turns spaces into %20 and newlines into %0A, so the text survives as a
        /// single query parameter.
        /// </summary>
        string EmailBody = System.Uri.EscapeDataString("Hi team,\n\n Please fill in your feedback here. \n\n");

        public MainWindow()
        {
            this.InitializeComponent();
            
            // A ContentDialog needs a XamlRoot before ShowAsync. If the window Content is not set
            // yet, the sender's XamlRoot is used instead. If neither exists, the message is logged
            // and not shown.
            Controller.ShowMessageDialog += async (o, e) =>
            {
                MessageDialog.RequestedTheme = Models.Manager.PreferencesModel.Theme;
                MessageDialogContent.Text = e.Content;
                var xRoot = Content?.XamlRoot;
                if (xRoot == null && o is FrameworkElement elem)
                {
                    xRoot = elem.XamlRoot;
                }
                if (xRoot != null)
                {
                    MessageDialog.XamlRoot = xRoot;
                    await MessageDialog.ShowAsync();
                }
                else
                {
                    Logger.Get.Warning("ShowMessageDialog: Unable to find valid XamlRoot, cannot display dialog");
                }
            };
            View.ShowEULADialog += async (o, e) =>
            {
                // The setting is stored as the string "True" or "False". A missing, empty or
                // "False" value shows the dialog again, so a user who declined sees it on the next
                // launch.
                var isEULAAccepted = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.UserAcceptedEULA);
                if (string.IsNullOrEmpty(isEULAAccepted) || isEULAAccepted == "False")
                {
                    EULADialog.XamlRoot = Content.XamlRoot;

                    var result = await EULADialog.ShowAsync();
                    // Only the primary button counts as acceptance. Any other result records
                    // "False" and exits the application.
                    if (result == ContentDialogResult.Primary)
                    {
                        Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.UserAcceptedEULA, "True");
                    }
                    else
                    {
                        Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.UserAcceptedEULA, "False");
                        Application.Current.Exit();
                    }
                }
                // Raised whether or not the dialog was shown, so listeners continue either way.
                View.AnalyticsDialogComplete?.Invoke(this, new EventArgs());
            };

            View.ShowAnalyticsDialog += async (o, e) =>
            {
                // Shown only while no analytics preference has been stored, so it appears once per
                // stored preference.
                if (Models.Manager.PreferencesModel.AnalyticsPreferenceAvailable == false)
                {
                    AnalyticsDialog.XamlRoot = Content.XamlRoot;
                    var result = await AnalyticsDialog.ShowAsync();
                    Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.UserAcceptedAnalytics, result == ContentDialogResult.Primary ? Strings.NO : Strings.YES);
                    // Completion is raised on a thread-pool thread rather than on the UI thread
                    // that awaited the dialog.
                    Task.Run(() =>
                    {
                        View.AnalyticsDialogComplete?.Invoke(this, new EventArgs());
                    });
                }
            };

            View.ShowGetHelpDialog += async (o, e) =>
            {
                GetHelpPopUp.XamlRoot = Content.XamlRoot;
                await GetHelpPopUp.ShowAsync();
            };

            Controller.DriverCheckUpdateComplete += (o, e) =>
            {
                RefreshSoftwareUpdateBadge();
            };

            Controller.NPUDriverCheckUpdateComplete += (o, e) =>
            {
                RefreshSoftwareUpdateBadge();
            };

            Controller.AppCheckUpdateComplete += (o, e) =>
            {
                RefreshSoftwareUpdateBadge();
            };
            // After each install completes, the badge is recounted and the lock is re-evaluated,
            // so the pane re-enables once no update is running.
            Controller.DriverInstallComplete += (o, e) =>
            {
                RefreshSoftwareUpdateBadge();
                UpdateNavigationLock();
            };
            Controller.NPUDriverInstallComplete += (o, e) =>
            {
                RefreshSoftwareUpdateBadge();
                UpdateNavigationLock();
            };
            Controller.AppInstallComplete += (o, e) =>
            {
                RefreshSoftwareUpdateBadge();
                UpdateNavigationLock();
            };
            // Clicking an update button starts an update, so the pane is locked immediately.
            View.DriverUpdateClicked += (o, e) =>
            {
                UpdateNavigationLock();
            };
            View.NPUDriverUpdateClicked += (o, e) =>
            {
                UpdateNavigationLock();
            };
            View.AppUpdateClicked += (o, e) =>
            {
                UpdateNavigationLock();
            };
            // A download that did not complete re-evaluates the lock, which can re-enable the
            // pane. A completed download leaves the lock unchanged.
            Controller.DriverDownloadComplete += (o, e) =>
            {
                if (!e.IsDownloadComplete)
                {
                    UpdateNavigationLock();
                }
            };
            Controller.NPUDriverDownloadComplete += (o, e) =>
            {
                if (!e.IsDownloadComplete)
                {
                    UpdateNavigationLock();
                }
            };
            Controller.AppDownloadComplete += (o, e) =>
            {
                if (!e.IsDownloadComplete)
                {
                    UpdateNavigationLock();
                }
            };
            // Clicking a toast notification goes to the software update page through NavigatePage,
            // so the saved selection and PageNavigated stay consistent.
            View.ToastNotificationClicked += (o, e) =>
            {
                NavigatePage(typeof(SoftwareUpdatePage), new EntranceNavigationTransitionInfo());
            };

            Controller.SendThemeChange += (s, e) => { ((FrameworkElement)Content).RequestedTheme = Models.Manager.PreferencesModel.Theme; };

            // The display settings item stays hidden unless the display is supported. It is shown
            // through the dispatcher because this event may arrive off the UI thread.
            Controller.DisplaySettingsInitComplete += (o, e) =>
            {
                if (Models.Manager.DisplaySettingsModel.IsDisplaySupported)
                {
                    DispatcherQueue.TryEnqueue(() =>
                    {
                        DisplaySettings.Visibility = Visibility.Visible;
                    });
                }
            };

            // Navigates the frame directly rather than through NavigatePage, so selectedMenuItem
            // is not updated and PageNavigated is not raised for these transitions.
            Controller.ShowGameDetailPage += (o, e) =>
            {
                DispatcherQueue.TryEnqueue(() =>
                {
                    if (e.Vis == Visibility.Visible)
                    {
                        ContentFrame.Navigate(typeof(GameDetailPage), null, new SlideNavigationTransitionInfo() { Effect = SlideNavigationTransitionEffect.FromRight });
                    }
                    else
                    {
                        ContentFrame.Navigate(typeof(GraphicsProfilePage), null, new SlideNavigationTransitionInfo() { Effect = SlideNavigationTransitionEffect.FromLeft });
                    }
                });
            };

            // Sets the badge from whatever update availability the models already hold before any
            // check-complete event arrives.
            RefreshSoftwareUpdateBadge();

            StringBuilder contents = new StringBuilder();
            // Reads the whole RTF license from the app's Assets folder. A missing file throws here
            // and stops window construction.
            using (StreamReader sr = new (AppContext.BaseDirectory + "Assets/" + "EVNEZO_Adreno_Control_Panel_Windows_Software_License_09-30-24.rtf"))
            {
                contents.Append(sr.ReadToEnd());
                contents.AppendLine();
            }
            // The text is loaded before the editor is made read-only, since a read-only
            // RichEditBox rejects document changes.
            EULAEditor.Document.SetText(Microsoft.UI.Text.TextSetOptions.FormatRtf, contents.ToString());
            EULAEditor.IsReadOnly = true;
            AnalyticsDialog.Content = "Allow Snapdragon Control Panel to send anonymous usage statistics? Sending anonymous usage statistics will help us make Snapdragon Control Panel a better tool.";
            AnalyticsDialog.Resources["ContentDialogMaxWidth"] = 596;

            // The native handle is kept in Globals for interop calls elsewhere, and is used here
            // to reach the AppWindow for sizing and icon setup.
            Globals.hWnd = WindowNative.GetWindowHandle(this);
            var appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(Globals.hWnd));

            appWindow.Resize(new Windows.Graphics.SizeInt32 { Width = 1260, Height = 780 });
            string path = Path.Combine(Package.Current.InstalledLocation.Path, "Assets", "SnapdragonControlPanel.ico");
            // The icon is set only when the file exists, so a missing icon leaves the default icon
            // instead of failing.
            if (File.Exists(path))
            {
                appWindow.SetIcon(path);
            }

            // Preselect first navigation item
            NavigationViewControl.SelectedItem = NavigationViewControl.MenuItems.OfType<NavigationViewItem>().First();

            // The initial page is opened after the first item is selected, so NavigatePage saves
            // that item as selectedMenuItem.
            NavigatePage(typeof(GraphicsProfilePage), new EntranceNavigationTransitionInfo());
            UpdateNavigationLock();

            var isNavBarExpanded = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.NavigationPaneExpanded);
            // Only an explicit "False" collapses the pane. A missing or empty setting keeps the
            // mode defined in XAML.
            if (!string.IsNullOrEmpty(isNavBarExpanded) && (isNavBarExpanded == "False"))
            {
                SetNavigationPaneState(false);
            }

            // Built with the installed app version, for example "Snapdragon Control Panel 1.2.3
            // Feedback", and escaped like the body.
            EmailSubject = System.Uri.EscapeDataString("Snapdragon Control Panel " + Models.Manager.AppUpdateModel.GetInstalledAppVersion() + " Feedback");
        }

        /// <summary>
        /// Reads the display name from the app package, which requires the app to run as a packaged
        /// app.
        /// </summary>
        public string GetAppTitleFromSystem()
        {
            return Package.Current.DisplayName;
        }

        /// <summary>
        /// True while any of the three updaters (graphics driver, NPU driver or app) reports an
        /// update in progress.
        /// </summary>
        private static bool IsUpdateInProgress()
        {
            return Models.Manager.DriverUpdateModel.IsUpdateInProgress || Models.Manager.NPUDriverUpdateModel.IsUpdateInProgress || Models.Manager.AppUpdateModel.IsUpdateInProgress;
        }

        private void UpdateNavigationLock()
        {
            // Disables the entire navigation view, not single items, so no page can be opened
            // during an update.
            NavigationViewControl.IsEnabled = !IsUpdateInProgress();
        }

        private void NavigationViewControl_ItemInvoked(NavigationView sender, NavigationViewItemInvokedEventArgs e)
        {
            // Menu items with a Tag represent pages. Items without a Tag are pane actions: expand,
            // collapse or get help.
            if (e.InvokedItemContainer != null && e.InvokedItemContainer.Tag != null)
            {
                var pageWrapper = PageWrapper.ToPageWrapper(e.InvokedItemContainer.Tag);
                if (pageWrapper != null)
                {
                    NavigateArgs navigateArgs = new NavigateArgs();
                    navigateArgs.Class = pageWrapper.Class;
                    navigateArgs.Content = e.InvokedItemContainer.Content.ToString();
                    // FrameNavigated is raised for every page item click, even when that page is
                    // already shown.
                    View.FrameNavigated?.Invoke(this, navigateArgs);

                    // The Tag holds a full type name, which is resolved by scanning the loaded
                    // assemblies. Navigation happens only when the type differs from the current
                    // page, which avoids reloading the same page.
                    Type newPageType = FindTypeInLoadedAssemblies(pageWrapper.Class);
                    Type currentPageType = ContentFrame.CurrentSourcePageType;
                    if (newPageType != currentPageType)
                    {
                        NavigatePage(newPageType, e.RecommendedNavigationTransitionInfo);
                    }
                }
            }
            else if (e.InvokedItemContainer != null)
            {
                // An item with no content is handled as the expand action. Restoring
                // selectedMenuItem keeps the current page highlighted instead of the action item.
                if (e.InvokedItemContainer.Content == null)
                {
                    NavigationViewControl.SelectedItem = selectedMenuItem;
                    SetNavigationPaneState(true);
                    Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.NavigationPaneExpanded, "True");
                }
                else if (e.InvokedItemContainer.Content.ToString() == Strings.COLLAPSE)
                {
                    NavigationViewControl.SelectedItem = selectedMenuItem;
                    SetNavigationPaneState(false);
                    // The choice is persisted as "False" so the constructor reopens the pane
                    // collapsed.
                    Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.NavigationPaneExpanded, "False");
                }
                else if (e.InvokedItemContainer.Content.ToString() == Strings.GETHELP)
                {
                    View.ShowGetHelpDialog?.Invoke(this, new EventArgs());
                }
            }
        }

        private void ContentFrame_Navigated(object sender, Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            if (ContentFrame.SourcePageType != null)
            {
                // Keeps the highlight in step with the frame by matching each menu and footer
                // item's wrapped class name against the shown page's full type name. If nothing
                // matches, the selection becomes null.
                NavigationViewControl.SelectedItem = NavigationViewControl.MenuItems.Concat(NavigationViewControl.FooterMenuItems).OfType<NavigationViewItem>().FirstOrDefault(n => PageWrapper.ToPageWrapper(n.Tag).Class.Equals(ContentFrame.SourcePageType.FullName));
            }
        }

        public void OnExit()
        {
        
        }
        
        /// <summary>
        /// Returns the first match in the order the AppDomain lists its assemblies, or null when no
        /// loaded assembly defines the name.
        /// </summary>
        static Type FindTypeInLoadedAssemblies(string typeName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(typeName);
                if (type != null)
                    return type;
            }
            return null;
        }

        async Task SendEmail(string emailURL)
        {
            await Launcher.LaunchUriAsync(new System.Uri(emailURL));
        }

        /// <summary>
        /// Builds a web compose link from the pre-escaped fields and launches it on a thread-pool
        /// task without awaiting it, so the click handler returns immediately.
        /// </summary>
        private void SendGmail_Clicked(object sender, RoutedEventArgs e)
        {
            string uriToEmail = $"https://mail.google.com/mail/?view=cm&fs=1&to={SupportEmail}&su={EmailSubject}&body={EmailBody}";
            Task.Run(async () => await SendEmail(uriToEmail));
        }

        private void SendOutlook_Clicked(object sender, RoutedEventArgs e)
        {
            string uriToEmail = $"https://outlook.office.com/mail/deeplink/compose?to={SupportEmail}&su={EmailSubject}&body={EmailBody}";
            Task.Run(async () => await SendEmail(uriToEmail));
        }
        /// <summary>
        /// Opens the community invite link in the default handler through a local async function
        /// run on a thread-pool task.
        /// </summary>
        private void OpenDiscord_Clicked(object sender, RoutedEventArgs e)
        {
            var uriToNavigate = "https://discord.com/invite/developer-community";

            async Task NavigateToDeveloperCommunity()
            {
                await Launcher.LaunchUriAsync(new System.Uri(uriToNavigate));
            }

            Task.Run(NavigateToDeveloperCommunity);
        }

        private void NavigatePage(Type pageType, NavigationTransitionInfo entranceNavigationTransitionInfo)
        {
            // Save last highlighted menu item, before navigating to another page
            selectedMenuItem = NavigationViewControl.SelectedItem;

            // Navigate to the specified page
            ContentFrame.Navigate(pageType, null, entranceNavigationTransitionInfo);

            // Notify the Snapdragon Control Panel Application that a Frame Has been navigated
            View.PageNavigated?.Invoke(this, new PageArgs() { PageType = ContentFrame.CurrentSourcePageType });
        }

        private void GetHelpPopUp_Closed(ContentDialog sender, ContentDialogClosedEventArgs args)
        {
            // Invoking Get Help selects its footer item. Closing the dialog puts the highlight
            // back on the page item.
            NavigationViewControl.SelectedItem = selectedMenuItem;
        }
        private void RefreshSoftwareUpdateBadge()
        {
            // Counts one for each updater with an update available, giving 0 to 3. For example,
            // driver and app updates with no NPU update give 2.
            var updateCount =
                (Models.Manager.DriverUpdateModel.DriverUpdateAvailable ? 1 : 0) +
                (Models.Manager.AppUpdateModel.AppUpdateAvailable ? 1 : 0) +
                (Models.Manager.NPUDriverUpdateModel.DriverUpdateAvailable ? 1 : 0);

            // At zero the badge is collapsed rather than showing a 0.
            if (updateCount > 0)
            {
                SoftwareUpdateBadge.Visibility = Visibility.Visible;
                SoftwareUpdateBadge.Value = updateCount;
            }
            else
            {
                SoftwareUpdateBadge.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Swaps the Expand and Collapse items so only the one that applies is visible. The
        /// separator spans 180 + 20 + 20 = 220 in the wide pane and 24 + 12 + 12 = 48 in the
        /// compact pane.
        /// </summary>
        private void SetNavigationPaneState(bool isExpanded)
        {
            if (isExpanded)
            {
                NavigationViewControl.PaneDisplayMode = NavigationViewPaneDisplayMode.Left;
                Expand.Visibility = Visibility.Collapsed;
                Collapse.Visibility = Visibility.Visible;
                FooterSeparatorLine.Width = 180;
                FooterSeparatorLine.Margin = new Thickness(20, 0, 20, 0);
            }
            else
            {
                NavigationViewControl.PaneDisplayMode = NavigationViewPaneDisplayMode.LeftCompact;
                Expand.Visibility = Visibility.Visible;
                Collapse.Visibility = Visibility.Collapsed;
                FooterSeparatorLine.Width = 24;
                FooterSeparatorLine.Margin = new Thickness(12, 0, 12, 0);
            }
        }

        /// <summary>
        /// COM interface, identified by its IID, through which a WinRT object is given an owner
        /// window handle. It derives from IUnknown, so Initialize occupies the first vtable slot
        /// after the IUnknown methods.
        /// </summary>
        [System.Runtime.InteropServices.ComImportAttribute]
        [System.Runtime.InteropServices.Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            void Initialize([System.Runtime.InteropServices.In] IntPtr hwnd);
        }
    }
}
