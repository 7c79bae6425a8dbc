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
        /// <summary>
        /// Typed as an interface so callers depend only on TryEnqueue, not on a concrete
        /// dispatcher.
        /// </summary>
        public static IQueue mainThreadQueue;
        /// <summary>
        /// A Steam app id is appended directly after the trailing space to form the key path.
        /// </summary>
        public const string steamUninstallBaseRegPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Steam App ";

        public enum ColorThemeEnum
        {
            Light = 0,
            Dark = 1,
            System = 2,
        }
    }

    public interface IQueue
    {
        bool TryEnqueue(DispatcherQueueHandler callback);
    }
}
