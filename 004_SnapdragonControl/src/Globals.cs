/*
 * Process-wide static state: the window handle, XAML root, games page, resources and a main-thread
 * queue. The UI DispatcherQueue is wrapped behind IQueue so callers can post work to the UI thread
 * through mainThreadQueue. The static fields start as null or zero until assigned.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

namespace SnapdragonControl
{
    public static class Globals
    {
        public static nint hWnd;
        public static XamlRoot xamlRoot;
        public static GamesPage gamesPage;
        public static ResourceDictionary globalResources;
        public static IQueue mainThreadQueue;
        /// <summary>
        /// Ends with a space so an app id can be appended directly, e.g. adding "123" gives
        /// "...\Steam App 123".
        /// </summary>
        public const string steamUninstallBaseRegPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Steam App ";
        /// <summary>
        /// The chipset whose NPU driver updates the app handles.
        /// </summary>
        public const SnapdragonControlUtilities.QPMApiClient.SnapdragonChipset SC_CHIPSET_SC8380_24_XP = SnapdragonControlUtilities.QPMApiClient.SnapdragonChipset.Snapdragon_X;

        public enum ColorThemeEnum
        {
            Light = 0,
            Dark = 1,
            System = 2,
        }
    }

    public interface IQueue
    {
        /// <summary>
        /// A false return means the callback was not queued and will not run.
        /// </summary>
        bool TryEnqueue(DispatcherQueueHandler callback);
        bool TryEnqueue(DispatcherQueuePriority priority, DispatcherQueueHandler callback);
    }

    /// <summary>
    /// The UI thread's DispatcherQueue as an IQueue.
    /// </summary>
    public class MainThreadQueue : IQueue
    {
        /// <summary>
        /// Every call is forwarded unchanged to this queue.
        /// </summary>
        private readonly DispatcherQueue m_queue;

        public MainThreadQueue(DispatcherQueue queue)
        {
            m_queue = queue;
        }

        public bool TryEnqueue(DispatcherQueueHandler callback) => m_queue.TryEnqueue(callback);

        public bool TryEnqueue(DispatcherQueuePriority priority, DispatcherQueueHandler callback) => m_queue.TryEnqueue(priority, callback);
    }
}
