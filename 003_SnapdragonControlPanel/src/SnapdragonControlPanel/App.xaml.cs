using System;
using System.IO;
using System.Linq;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;
using SnapdragonControl;
using SnapdragonControl.Events;
using Windows.ApplicationModel.Background;
using Windows.Storage;

namespace SnapdragonControlPanel
{
    /// <summary>
    /// Starts the app on the UI thread. The order matters: the models post to the UI queue and
    /// subscribe to the core service in their constructors, and the main window reads the models
    /// in its constructor.
    /// </summary>
    public partial class App : Application
    {
        private const string BackgroundTaskName = "SoftwareUpdateBgTask";
        private const string DriverDownloadFolderName = "SnapdragonDrivers";

        private MainWindow m_window;

        public App()
        {
            InitializeComponent();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            Globals.mainThreadQueue = new MainThreadQueue(DispatcherQueue.GetForCurrentThread());
            Globals.globalResources = Resources;

            string appDataPath = ApplicationData.Current.LocalFolder.Path;
            Logger.Get.UseNativeLogger(new CoreInterface.Logger());
            CoreBackendWrapper.Initialize(appDataPath, AppContext.BaseDirectory);

            Models.Manager.Initialize(Path.Combine(appDataPath, "Telemetry"), DriverDownloadFolderName);

            m_window = new MainWindow();
            // The stored theme from the first frame; later changes come through SendThemeChange.
            ((FrameworkElement)m_window.Content).RequestedTheme = Models.Manager.PreferencesModel.Theme;
            // The EULA dialog needs the content's XamlRoot, which exists once the content has loaded.
            ((FrameworkElement)m_window.Content).Loaded += (s, e) => View.ShowEULADialog?.Invoke(this, EventArgs.Empty);
            m_window.Closed += (s, e) =>
            {
                View.WindowClosed?.Invoke(this, EventArgs.Empty);
                CoreBackendWrapper.CoreBackend.ShutdownCoreService();
            };
            m_window.Activate();

            RegisterBackgroundTask();

            // Started by a click on an update toast: show the updates.
            if (AppInstance.GetCurrent().GetActivatedEventArgs().Kind == ExtendedActivationKind.ToastNotification)
            {
                View.ToastNotificationClicked?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The update check runs once a day while the internet is available, also when the app is
        /// closed; it is registered once.
        /// </summary>
        private static async void RegisterBackgroundTask()
        {
            try
            {
                if (BackgroundTaskRegistration.AllTasks.Values.Any(task => task.Name == BackgroundTaskName))
                {
                    return;
                }

                var access = await BackgroundExecutionManager.RequestAccessAsync();
                if (access is BackgroundAccessStatus.DeniedByUser or BackgroundAccessStatus.DeniedBySystemPolicy or BackgroundAccessStatus.Unspecified)
                {
                    Logger.Get.Warning("The update check cannot run in the background: {0}", access);
                    return;
                }

                var builder = new BackgroundTaskBuilder
                {
                    Name = BackgroundTaskName,
                    TaskEntryPoint = typeof(SoftwareUpdateBgTask.ToastBgTask).FullName,
                };
                builder.SetTrigger(new TimeTrigger(24 * 60, false));
                builder.AddCondition(new SystemCondition(SystemConditionType.InternetAvailable));
                builder.Register();
            }
            catch (Exception ex)
            {
                Logger.Get.Error("Registering the update check failed: {0}", ex.Message);
            }
        }
    }
}
