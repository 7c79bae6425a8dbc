/*
 * The three static classes hold the app's event channels as public delegate fields, and the
 * classes after them are the payloads these channels carry. A field is null until something
 * subscribes, so ?.Invoke does nothing when there are no subscribers. Handlers run synchronously
 * on the raising thread, in the order they were added, and stay attached for the life of the
 * process unless removed with -=. Assigning a field with = instead of += drops every earlier
 * subscriber. The argument classes are plain settable properties with no checks, so an unset
 * property reads as null, false or 0.
 */
using System;
using Microsoft.UI.Xaml;

namespace SnapdragonControl.Events
{
    /// <summary>
    /// The app's events hub. Models and pages talk through these delegate fields rather than
    /// through C# events: any class may raise one with ?.Invoke and subscribe with +=.
    /// Core: the native core service. Controller: what the models announce. View: what the pages
    /// and the window report.
    /// </summary>
    public static class Core
    {
        /// <summary>
        /// Raised once the native core service reports that it is ready.
        /// </summary>
        public static EventHandler Initialized;
    }

    /// <summary>
    /// The plain EventHandler fields carry no data: their handlers learn only that the event
    /// happened, and the args are whatever the raiser passes, such as EventArgs.Empty.
    /// </summary>
    public static class Controller
    {
        public static EventHandler<UpdateAppArgs> AppCheckUpdateComplete;
        public static EventHandler<AppDownloadStatus> AppDownloadComplete;
        public static EventHandler<AppInstallStatus> AppInstallComplete;
        public static EventHandler DisplaySettingsInitComplete;
        public static EventHandler<UpdateDriverArgs> DriverCheckUpdateComplete;
        public static EventHandler<DriverDownloadStatusArgs> DriverDownloadComplete;
        public static EventHandler<DriverInstallStatusArgs> DriverInstallComplete;
        public static EventHandler FavoritesGameCoverUpdated;
        public static EventHandler GameCoversInitComplete;
        public static EventHandler GameMetadataInitComplete;
        public static EventHandler GameSettingsInitComplete;
        public static EventHandler<InitializeSystemInfoArgs> InitializeSystemInfo;
        public static EventHandler InstalledDriverVersionAvailable;
        public static EventHandler InstalledNPUDriverVersionAvailable;
        public static EventHandler<InvalidateSettingsArgs> InvalidateSettings;
        public static EventHandler<AppDownloadStatus> LatestAppDownloadFromQPMComplete;
        public static EventHandler<AppInstallStatus> LatestAppInstallComplete;
        public static EventHandler<DriverDownloadStatusArgs> LatestDriverDownloadFromQPMComplete;
        public static EventHandler<DriverInstallStatusArgs> LatestDriverInstallComplete;
        public static EventHandler<DriverDownloadStatusArgs> LatestNPUDriverDownloadFromQPMComplete;
        public static EventHandler<DriverInstallStatusArgs> LatestNPUDriverInstallComplete;
        public static EventHandler<GameMetadataArgs> MetadataDownloadComplete;
        /// <summary>
        /// This and DriverCheckUpdateComplete carry identical payloads, as do the other driver and
        /// NPU driver pairs. A handler attached to both cannot tell them apart by its arguments.
        /// </summary>
        public static EventHandler<UpdateDriverArgs> NPUDriverCheckUpdateComplete;
        public static EventHandler<DriverDownloadStatusArgs> NPUDriverDownloadComplete;
        public static EventHandler<DriverInstallStatusArgs> NPUDriverInstallComplete;
        public static EventHandler PackageScanComplete;
        public static EventHandler<ProfileCheckCompleteArgs> ProfileCheckComplete;
        public static EventHandler<AppInfoArgs> QueryQPMForAvailableAppComplete;
        public static EventHandler<DriverInfoArgs> QueryQPMForAvailableDriversComplete;
        public static EventHandler<DriverInfoArgs> QueryQPMForAvailableNPUDriversComplete;
        public static EventHandler<SelectGameArgs> SelectGameInLibrary;
        public static EventHandler<GameArgs> SendGameProfileTelemetry;
        public static EventHandler<AppInfoArgs> SendTelemetryQueryQPMAvailableAppComplete;
        public static EventHandler<DriverInfoArgs> SendTelemetryQueryQPMAvailableDriversComplete;
        /// <summary>
        /// Carries no theme, while App applies the stored theme only once at launch, so a handler
        /// must look the new theme up itself.
        /// </summary>
        public static EventHandler SendThemeChange;
        public static EventHandler ShowAddGameDialog;
        public static EventHandler ShowFavorites;
        public static EventHandler<VisibleArgs> ShowGameDetailPage;
        public static EventHandler ShowGamesApps;
        public static EventHandler<ShowMessageDialogArgs> ShowMessageDialog;
        public static EventHandler SystemInfoInitComplete;
        public static EventHandler UpdateSettings;
    }

    /// <summary>
    /// App raises View events with itself as sender. In the window's Closed handler, WindowClosed
    /// runs before ShutdownCoreService, so its handlers can still call into the core.
    /// </summary>
    public static class View
    {
        public static EventHandler<LibraryAppArgs> AddAppToLibraryList;
        public static EventHandler<AddGameCheckboxChangedArgs> AddGameCheckboxChanged;
        public static EventHandler<AddGameFilterChangedArgs> AddGameFilterChanged;
        public static EventHandler AnalyticsDialogComplete;
        public static EventHandler AppCheckUpdateClicked;
        public static EventHandler AppUpdateClicked;
        public static EventHandler CategoryInfoPageLoaded;
        public static EventHandler DriverCheckUpdateClicked;
        public static EventHandler DriverUpdateClicked;
        public static EventHandler<GameArgs> FavoriteAdded;
        public static EventHandler<GameArgs> FavoriteRemoved;
        public static EventHandler<NavigateArgs> FrameNavigated;
        public static EventHandler<GameArgs> GameAdded;
        public static EventHandler GameDetailsPageLoaded;
        public static EventHandler GameDetailsPageUnloaded;
        public static EventHandler<AddGameFilterChangedArgs> GameDetailsSearchChanged;
        public static EventHandler<GameLibraryFilterChangedArgs> GameLibraryFilterChanged;
        public static EventHandler<AddGameFilterChangedArgs> GameLibrarySearchChanged;
        public static EventHandler<GameArgs> GameRemoved;
        public static EventHandler<GameArgs> GameSelectionChanged;
        public static EventHandler LaunchClicked;
        public static EventHandler<PageArgs> LeavePage;
        public static EventHandler<LibraryAppSelectionChangeArgs> LibraryListSelectionChange;
        public static EventHandler NPUDriverCheckUpdateClicked;
        public static EventHandler NPUDriverUpdateClicked;
        public static EventHandler OptimizeGameClicked;
        public static EventHandler<PageArgs> PageNavigated;
        public static EventHandler RefreshGameSettingsClicked;
        public static EventHandler RefreshLibraryClicked;
        public static EventHandler<LibraryAppArgs> RemoveAppFromLibraryList;
        public static EventHandler<SettingArgs> SettingChanged;
        public static EventHandler ShowAnalyticsDialog;
        /// <summary>
        /// Raised from the window content's Loaded handler, so its handlers can rely on the
        /// content's XamlRoot. The models built by Models.Manager.Initialize are already in place,
        /// because App calls it before creating the window.
        /// </summary>
        public static EventHandler ShowEULADialog;
        public static EventHandler ShowGetHelpDialog;
        public static EventHandler<ShowOrHideSystemInfoDetailsArgs> ShowOrHideSystemInfoDetails;
        /// <summary>
        /// Raised at the end of OnLaunched, and only when the app was started from a toast; a
        /// handler attached after that point misses it.
        /// </summary>
        public static EventHandler ToastNotificationClicked;
        public static EventHandler WindowClosed;
    }

    /// <summary>
    /// ShowGame is false unless the raiser sets it.
    /// </summary>
    public class GameArgs : EventArgs
    {
        public GameCover Game { get; set; }
        public bool ShowGame { get; set; }
    }

    public class SelectGameArgs : EventArgs
    {
        /// <summary>
        /// Nothing here restricts Index, so any range check on it belongs to the handler.
        /// </summary>
        public int Index { get; set; }
    }

    public class VisibleArgs : EventArgs
    {
        public Visibility Vis { get; set; }
    }

    public class InvalidateSettingsArgs : EventArgs
    {
        public bool Clear { get; set; }
    }

    /// <summary>
    /// The result of a profile operation. AppName is the profile's app name as the core reports
    /// it, or null for a result that does not come from the core.
    /// </summary>
    public class ProfileCheckCompleteArgs : EventArgs
    {
        /// <summary>
        /// Success defaults to false, so a result raised without setting it reads as a failure.
        /// </summary>
        public bool Success { get; set; }
        public string AppName { get; set; }
    }

    public class ShowMessageDialogArgs : EventArgs
    {
        public string Content { get; set; }
    }

    public class GameMetadataArgs : EventArgs
    {
        public string AppID { get; set; }
        public string GameHeaderImagePath { get; set; }
    }

    public class LibraryAppArgs : EventArgs
    {
        public string Location { get; set; }
        public string Name { get; set; }
        public bool ChooseExe { get; set; }
    }

    public class LibraryAppSelectionChangeArgs : EventArgs
    {
        public string WarningText { get; set; }
        public bool NewInsert { get; set; }
        public int SelectedItemIndex { get; set; }
    }

    public class AddGameCheckboxChangedArgs : EventArgs
    {
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// The search text of the add-game list, and of the library and game detail searches.
    /// </summary>
    public class AddGameFilterChangedArgs : EventArgs
    {
        public string Filter { get; set; }
    }

    /// <summary>
    /// One enum carries both the content filters and the sort orders, and each event carries one
    /// member, so a filter change and a sort change arrive as separate events. FilterAll is 0, so
    /// an args object with Filters unset means FilterAll.
    /// </summary>
    public enum GameLibraryFilterChanges
    {
        FilterAll,
        FilterGames,
        FilterSoftware,
        SortByLastPlayed,
        SortByAlphabetical,
        SortByCreationDate,
    }

    public class GameLibraryFilterChangedArgs : EventArgs
    {
        public GameLibraryFilterChanges Filters { get; set; }
    }

    public class SettingArgs : EventArgs
    {
        public string Name { get; set; }
        /// <summary>
        /// Value travels as a string whatever the setting is, and Type gives the handler the
        /// setting's ComboSetting.SettingType.
        /// </summary>
        public string Value { get; set; }
        public ComboSetting.SettingType Type { get; set; }
    }

    public class PageArgs : EventArgs
    {
        /// <summary>
        /// A Type, so handlers compare it with typeof of a page class. NavigateArgs.Class, by
        /// contrast, holds the full name as a string.
        /// </summary>
        public Type PageType { get; set; }
    }

    /// <summary>
    /// Class is the full name of the page navigated to, Content what it shows.
    /// </summary>
    public class NavigateArgs : EventArgs
    {
        public string Class { get; set; }
        public string Content { get; set; }
    }

    public class InitializeSystemInfoArgs : EventArgs
    {
        /// <summary>
        /// Eight independent flags, a panel and an expander each for Dx11, Dx12, Vk and Cl; any
        /// flag left unset reads false.
        /// </summary>
        public bool ShowDx11Panel { get; set; }
        public bool ShowDx12Panel { get; set; }
        public bool ShowVkPanel { get; set; }
        public bool ShowClPanel { get; set; }
        public bool ShowDx11Expander { get; set; }
        public bool ShowDx12Expander { get; set; }
        public bool ShowVkExpander { get; set; }
        public bool ShowClExpander { get; set; }
    }

    public class ShowOrHideSystemInfoDetailsArgs : EventArgs
    {
        public string Name { get; set; }
        public bool Show { get; set; }
    }

    /// <summary>
    /// Why an update check failed; the update client names these members in its error type.
    /// </summary>
    public enum UpdateCheckErrorType
    {
        /// <summary>
        /// None is 0 and therefore the default. An UpdateDriverArgs or UpdateAppArgs whose
        /// ErrorType was never set reports None even when IsSuccess is false.
        /// </summary>
        None,
        NetworkError,
        AuthenticationError,
        UnsupportedDevice,
        ParsingError,
        UnknownError,
    }

    public class UpdateDriverArgs : EventArgs
    {
        public bool IsNewDriverAvailable { get; set; }
        public bool IsSuccess { get; set; }
        public bool IsUserInitiated { get; set; }
        public string ErrorMessage { get; set; }
        public UpdateCheckErrorType ErrorType { get; set; }
    }

    /// <summary>
    /// Has the same members as UpdateDriverArgs but is a separate type, so an
    /// EventHandler&lt;UpdateDriverArgs&gt; cannot be attached to AppCheckUpdateComplete.
    /// </summary>
    public class UpdateAppArgs : EventArgs
    {
        public bool IsNewAppAvailable { get; set; }
        public bool IsSuccess { get; set; }
        public bool IsUserInitiated { get; set; }
        public string ErrorMessage { get; set; }
        public UpdateCheckErrorType ErrorType { get; set; }
    }

    public class DriverDownloadStatusArgs : EventArgs
    {
        public bool IsDownloadComplete { get; set; }
        public string Version { get; set; }
        public string DownloadedFileName { get; set; }
    }

    /// <summary>
    /// Has the same members as DriverDownloadStatusArgs and derives from EventArgs, even though its
    /// name lacks the Args suffix.
    /// </summary>
    public class AppDownloadStatus : EventArgs
    {
        public bool IsDownloadComplete { get; set; }
        public string Version { get; set; }
        public string DownloadedFileName { get; set; }
    }

    public class DriverInstallStatusArgs : EventArgs
    {
        public bool IsInstallSuccess { get; set; }
    }

    public class AppInstallStatus : EventArgs
    {
        public bool IsInstallSuccess { get; set; }
    }

    public class DriverInfoArgs : EventArgs
    {
        public bool IsSuccess { get; set; }
        public string DriverDate { get; set; }
        public string DriverVersion { get; set; }
        public string UniversalVersion { get; set; }
        public string DriverType { get; set; }
        public string DriverBranch { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// ErrorType is a string here, unlike the UpdateCheckErrorType enum in UpdateDriverArgs, so
        /// moving a value between them needs a parse or a ToString.
        /// </summary>
        public string ErrorType { get; set; }
    }

    public class AppInfoArgs : EventArgs
    {
        public bool IsSuccess { get; set; }
        public string AppDate { get; set; }
        public string AppVersion { get; set; }
        public string AppBranch { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Matches DriverInfoArgs without DriverType and UniversalVersion, and ErrorType is again a
        /// string.
        /// </summary>
        public string ErrorType { get; set; }
    }

    public class CloseAppArgs : EventArgs
    {
        /// <summary>
        /// AppUpTime is a string, so its format is set by whoever fills it; the two counts are
        /// plain ints with no check.
        /// </summary>
        public string AppUpTime { get; set; }
        public int AppProfileCount { get; set; }
        public int NewProfileCount { get; set; }
        public string CurrentScreen { get; set; }
    }
}
