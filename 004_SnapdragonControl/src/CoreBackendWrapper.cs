using System;
using CoreInterface;

namespace SnapdragonControl
{
    /// <summary>
    /// Holds the app's one native core service. It is created on first use, so the models can
    /// subscribe to its events in their constructors; Initialize then starts the service. When the
    /// service reports that it is ready, Core.Initialized is raised on the UI thread and the core
    /// is asked for the system and display information, whose results arrive as SystemInfoReady
    /// and DisplayInfoReady.
    /// </summary>
    public static class CoreBackendWrapper
    {
        private static readonly Lazy<CoreAPI> s_coreBackend = new(() =>
        {
            var coreBackend = new CoreAPI();
            coreBackend.RaiseUIEvent += OnUIEvent;
            return coreBackend;
        });

        public static CoreAPI CoreBackend => s_coreBackend.Value;

        public static void Initialize(string appDataPath, string binPath)
        {
            CoreBackend.Initialize(appDataPath, binPath);
        }

        private static void OnUIEvent(object sender, UIEvent e)
        {
            if (e.type == UIEventType.CoreServiceReady)
            {
                Logger.Get.Info("Core service ready.");
                // The models fill UI-bound collections when the core is ready, so that happens on
                // the UI thread.
                Globals.mainThreadQueue.TryEnqueue(() =>
                {
                    Events.Core.Initialized?.Invoke(null, EventArgs.Empty);
                    CoreBackend.UpdateSystemInfo();
                    CoreBackend.UpdateDisplayInfo();
                });
            }
        }
    }
}
