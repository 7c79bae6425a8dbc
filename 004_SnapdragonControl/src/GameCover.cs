using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using EvviZa.SupportedGames.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json;

namespace SnapdragonControl
{
    /// <summary>
    /// One entry of the game library: a game or app with its GPU settings profile. The library is
    /// saved as JSON in the Games preference; members marked JsonIgnore are worked out again at
    /// run time. The "add new game" cover has no location and sorts first; the other covers sort
    /// by when they were last used, newest first.
    /// </summary>
    public class GameCover : INotifyPropertyChanged, IComparable<GameCover>
    {
        public enum CreationMethod
        {
            None,
            AutoCreateSteam,
            AddNew_ChooseExe,
            AddNew_SearchGame,
        }

        public enum OptimizationState
        {
            NotOptimizable,
            Optimizable,
            Optimized,
        }

        /// <summary>
        /// A Steam game is launched, and known, by this URL followed by its app id.
        /// </summary>
        public const string SteamLaunchPrefix = "steam://rungameid/";

        public string Title { get; set; } = "";

        /// <summary>
        /// The executable, the package's folder, or for a Steam game its steam://rungameid/ URL.
        /// </summary>
        public string AppLocation { get; set; } = "";

        public bool IsPackaged { get; set; }
        public CreationMethod Creation { get; set; }

        /// <summary>
        /// The core service's name for the game's profile, known once the profile is created.
        /// </summary>
        public string AppKey { get; set; } = "";
        public string ProfileFile { get; set; } = "";
        public DateTime TimeLastModified { get; set; } = DateTime.Now;
        public DateTime TimeProfileCreated { get; set; } = DateTime.Now;
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> AssociatedBinaryKeys { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> AssociatedBinaryProfileFiles { get; set; } = new Dictionary<string, string>();

        public Visibility IsFavoriteVisible
        {
            get => m_isFavoriteVisible;
            set
            {
                m_isFavoriteVisible = value;
                RaisePropertyChanged(nameof(IsFavoriteVisible));
            }
        }

        [JsonIgnore]
        public bool IsSteam => AppLocation.StartsWith(SteamLaunchPrefix, StringComparison.OrdinalIgnoreCase);

        [JsonIgnore]
        public bool OptimizabilityCheckComplete { get; set; }

        [JsonIgnore]
        public ObservableCollection<GameSettingsSchema> OptimizedSettings { get; } = new ObservableCollection<GameSettingsSchema>();

        [JsonIgnore]
        public OptimizationState GameOptimizationState
        {
            get => m_optimizationState;
            set
            {
                m_optimizationState = value;
                RaisePropertyChanged(nameof(GameOptimizationState), nameof(IsOptimizable), nameof(ShowSettingsList), nameof(ShowConfigMissingMessage),
                    nameof(OptimizeDescriptionText), nameof(OptimizeButtonText), nameof(OptimizeButtonColor));
            }
        }

        [JsonIgnore]
        public bool IsOptimizable => m_optimizationState != OptimizationState.NotOptimizable;

        [JsonIgnore]
        public bool ConfigFileExists
        {
            get => m_configFileExists;
            set
            {
                m_configFileExists = value;
                RaisePropertyChanged(nameof(ConfigFileExists), nameof(ShowSettingsList), nameof(ShowConfigMissingMessage));
            }
        }

        [JsonIgnore]
        public string OptimizationDetails
        {
            get => m_optimizationDetails;
            set
            {
                m_optimizationDetails = value;
                RaisePropertyChanged(nameof(OptimizationDetails), nameof(OptimizationDetailsVisibility));
            }
        }

        [JsonIgnore]
        public Visibility ShowSettingsList => IsOptimizable && ConfigFileExists ? Visibility.Visible : Visibility.Collapsed;

        [JsonIgnore]
        public Visibility ShowConfigMissingMessage => IsOptimizable && !ConfigFileExists ? Visibility.Visible : Visibility.Collapsed;

        [JsonIgnore]
        public Visibility OptimizationDetailsVisibility => string.IsNullOrEmpty(OptimizationDetails) ? Visibility.Collapsed : Visibility.Visible;

        [JsonIgnore]
        public string OptimizeDescriptionText => m_optimizationState == OptimizationState.Optimized ? Strings.GAME_SETTINGS_OPTIMIZED : Strings.OPTIMIZE_GAMING_EXPERIENCE;

        [JsonIgnore]
        public string OptimizeButtonText => m_optimizationState == OptimizationState.Optimized ? Strings.REVERT : Strings.OPTIMIZE;

        /// <summary>
        /// The accent colour invites the optimization; an optimized game's Revert button keeps the
        /// default background.
        /// </summary>
        [JsonIgnore]
        public Brush OptimizeButtonColor => m_optimizationState == OptimizationState.Optimized
            ? null
            : Application.Current.Resources["AccentFillColorDefaultBrush"] as Brush;

        /// <summary>
        /// The cover's picture, such as a Steam game's header image; made only for covers that
        /// show icons.
        /// </summary>
        [JsonIgnore]
        public ImageSource Icon => m_initializeIcons && !string.IsNullOrEmpty(m_iconPath) ? new BitmapImage(new Uri(m_iconPath)) : null;

        public event PropertyChangedEventHandler PropertyChanged;

        private Visibility m_isFavoriteVisible = Visibility.Collapsed;
        private OptimizationState m_optimizationState = OptimizationState.NotOptimizable;
        private bool m_configFileExists = true;
        private string m_optimizationDetails = "";
        private string m_iconPath = "";
        private readonly bool m_initializeIcons;

        public GameCover(string title, string location, bool isPackaged, CreationMethod creationMethod, bool initializeIcons)
        {
            Title = title;
            AppLocation = location ?? "";
            IsPackaged = isPackaged;
            Creation = creationMethod;
            m_initializeIcons = initializeIcons;
        }

        /// <summary>
        /// Used when the library is read back from the preference file.
        /// </summary>
        [JsonConstructor]
        private GameCover()
        {
            m_initializeIcons = true;
        }

        public bool IsAddButton() => string.IsNullOrEmpty(AppLocation);

        /// <summary>
        /// Whether a profile result from the core is this game's: the core names the profile by
        /// the game's AppKey, "&lt;title&gt;-&lt;id&gt;", which a new game learns from that result.
        /// A result without a name counts as this game's.
        /// </summary>
        public bool IsProfileOf(string appName)
        {
            if (appName == null || appName == AppKey)
            {
                return true;
            }
            int separator = appName.LastIndexOf('-');
            return AppKey == "" && separator > 0 && appName.Substring(0, separator) == Title;
        }

        /// <summary>
        /// The Steam app id, or "" for a game that is not from Steam.
        /// </summary>
        public string GetAppId() => IsSteam ? AppLocation.Substring(SteamLaunchPrefix.Length).Trim('/') : "";

        /// <summary>
        /// Gives a new library entry its profile, where every setting follows the universal
        /// settings, and a Steam game's header image when its metadata is in.
        /// </summary>
        public void Initialize()
        {
            if (Settings.Count == 0)
            {
                Settings = Models.Manager.GPUSettingsModel.GetDefaultSettings();
            }
            TimeProfileCreated = DateTime.Now;
            TimeLastModified = DateTime.Now;
            if (m_initializeIcons && IsSteam && Models.Manager.GameMetadataModel.GameHeaderImagePath.TryGetValue(GetAppId(), out var headerImage))
            {
                UpdateIcon(headerImage);
            }
        }

        public void Touch()
        {
            TimeLastModified = DateTime.Now;
        }

        public void UpdateIcon(string path)
        {
            m_iconPath = path ?? "";
            RaisePropertyChanged(nameof(Icon));
        }

        public void SetFavorite()
        {
            IsFavoriteVisible = Visibility.Visible;
        }

        public void ResetFavorite()
        {
            IsFavoriteVisible = Visibility.Collapsed;
        }

        public void ResetSettingsToUniversal()
        {
            Settings = Models.Manager.GPUSettingsModel.GetDefaultSettings();
        }

        public void ResetSettingsToAppDefault()
        {
            Settings = Models.Manager.GPUSettingsModel.GetStandardProfileSettings();
        }

        /// <summary>
        /// The profile the core service stores for this game. Settings that follow the universal
        /// settings carry the current universal value.
        /// </summary>
        public CoreInterface.AppProfile ConvertToAppProfile()
        {
            var universalSettings = Models.Manager.GPUSettingsModel.UniversalSettings;
            var profile = Settings.ToDictionary(
                kvp => kvp.Key,
                kvp => kvp.Value.StartsWith(Strings.UNIVERSAL_SETTING) && universalSettings.TryGetValue(kvp.Key, out var universalValue) ? universalValue : kvp.Value);

            return new CoreInterface.AppProfile
            {
                AppName = Title,
                ExeName = Path.GetFileName(AppLocation.TrimEnd('\\', '/')),
                ExePath = AppLocation,
                InstallDate = TimeProfileCreated.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                Profile = profile,
                ProfileFile = ProfileFile,
                AssociatedBinaries = AssociatedBinaryKeys.Keys.ToList(),
                AssociatedBinaryKeys = AssociatedBinaryKeys,
                AssociatedBinaryProfileFiles = AssociatedBinaryProfileFiles,
            };
        }

        /// <summary>
        /// "title|how it was added|where it comes from", for the profile telemetry.
        /// </summary>
        public string GetTelemetryAppInfo() =>
            Title + "|" + Creation + "|" + (IsSteam ? "Steam" : IsPackaged ? "Packaged" : "Executable");

        /// <summary>
        /// "setting:value" pairs joined by '|', for the profile telemetry.
        /// </summary>
        public string GetTelemetryGraphicsInfo() =>
            string.Join("|", Settings.Select(kvp => kvp.Key + ":" + kvp.Value));

        public int CompareTo(GameCover other)
        {
            if (other == null)
            {
                return -1;
            }
            if (IsAddButton() != other.IsAddButton())
            {
                return IsAddButton() ? -1 : 1;
            }
            return other.TimeLastModified.CompareTo(TimeLastModified);
        }

        private void RaisePropertyChanged(params string[] properties)
        {
            foreach (var property in properties)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
