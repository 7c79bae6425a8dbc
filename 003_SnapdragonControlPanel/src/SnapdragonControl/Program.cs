using System;
using System.Threading;
using SnapdragonControl.SnapdragonControlPanel_XamlTypeInfo;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;
using WinRT;

namespace SnapdragonControl
{
    public class Program
    {
        [global::System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [global::System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [global::System.Runtime.InteropServices.DllImport("ole32.dll")]
        private static extern uint CoWaitForMultipleObjects(uint dwFlags, uint dwMilliseconds, ulong nHandles, IntPtr[] pHandles, out uint dwIndex);

        [global::System.STAThreadAttribute]
        static int Main(string[] args)
        {
            try
            {
                // Must run before any WinRT call, including the AppInstance lookups in LaunchApp.
                WinRT.ComWrappersSupport.InitializeComWrappers();
                if (LaunchApp())
                {
                    global::Microsoft.UI.Xaml.Application.Start((p) => {
                        // Lets awaits in the app resume on the UI dispatcher thread.
                        var context = new global::Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext(global::Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
                        global::System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                        new SnapdragonControlPanel.App();
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An unhandled exception occurred: " + ex.Message);
            }
            return 0;
        }

        static bool LaunchApp()
        {
            var activationArgs = AppInstance.GetCurrent().GetActivatedEventArgs();

            // The first process to register this key owns it; later launches get the owner's key
            // back, so IsCurrent separates them.
            var key = AppInstance.FindOrRegisterForKey("ACPInstance");

            if (!key.IsCurrent)
            {
                // Another process owns the key: bring its main window forward, hand it this
                // activation (such as a toast click) and return false so Main exits without
                // starting the UI.
                var process = System.Diagnostics.Process.GetProcessById((int)key.ProcessId);
                ShowWindow(process.MainWindowHandle, 9);
                SetForegroundWindow(process.MainWindowHandle);
                RedirectActivationTo(activationArgs, key);
                return false;
            }
            else
            {
                key.Activated += OnActivated;
                return true;
            }
        }

        /// <summary>
        /// Main is an STA thread, so the redirect runs on a worker thread and is waited for with
        /// CoWaitForMultipleObjects, which keeps COM calls flowing while it waits.
        /// </summary>
        private static void RedirectActivationTo(AppActivationArguments args, AppInstance keyInstance)
        {
            using var redirected = new ManualResetEvent(false);
            Task.Run(() =>
            {
                try
                {
                    keyInstance.RedirectActivationToAsync(args).AsTask().Wait();
                }
                finally
                {
                    redirected.Set();
                }
            });
            CoWaitForMultipleObjects(0, 0xFFFFFFFF, 1, new[] { redirected.SafeWaitHandle.DangerousGetHandle() }, out _);
        }

        private static void OnActivated(object? sender, Microsoft.Windows.AppLifecycle.AppActivationArguments args)
        {
            // A click on an update toast while the app runs: the window shows the updates, on its
            // own thread.
            if (args.Kind == ExtendedActivationKind.ToastNotification)
            {
                Globals.mainThreadQueue?.TryEnqueue(() => Events.View.ToastNotificationClicked?.Invoke(null, EventArgs.Empty));
            }
        }
    }
}
