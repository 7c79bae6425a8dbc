/*
 * Gathers the apps the add-game dialog can offer from three sources, and rebuilds FilteredApps
 * whenever the search text, the hide-system-apps checkbox or the chosen executables change. The
 * constructor loads the saved executables, subscribes to the View events and starts the first
 * scan. Until that background scan posts its results to the main thread queue, only the chosen
 * executables are known. The package manager and registry lookups run on a worker task, and the
 * fields are replaced inside the queued callback. A failure in either lookup is logged and leaves
 * that source empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using SnapdragonControl.Events;
using Windows.Management.Deployment;

namespace SnapdragonControl
{
    /// <summary>
    /// The apps the add-game dialog offers: the packaged apps installed for the user (from the
    /// package manager), the Steam games (from their uninstall entries) and the executables the
    /// user picked (kept in the ChooseExeApps preference). FilteredApps is that list as the dialog
    /// shows it: filtered by the search text and, when asked, without the apps Windows ships.
    /// </summary>
    public class PackageModel
    {
        /// <summary>
        /// Both paths are relative to HKEY_LOCAL_MACHINE and are opened in its 32-bit view.
        /// </summary>
        private const string UninstallRegPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string SteamRegPath = "SOFTWARE\\Valve\\Steam";

        public ObservableCollection<ViewAppInfo> FilteredApps { get; } = new ObservableCollection<ViewAppInfo>();

        /// <summary>
        /// An empty string means no search filter.
        /// </summary>
        public string SearchString { get; private set; } = "";

        /// <summary>
        /// The app ids of the installed Steam games.
        /// </summary>
        public List<string> SteamLibraryGames { get; private set; } = new List<string>();

        /// <summary>
        /// True when the Steam key has an InstallPath value, even if no Steam games are found.
        /// </summary>
        public bool IsSteamInstalled { get; private set; }

        /// <summary>
        /// Both scan results are replaced whole by each scan rather than edited, so one scan's
        /// results appear together.
        /// </summary>
        private List<PackagedApp> m_packagedApps = new List<PackagedApp>();
        private Dictionary<string, BaseApp> m_steamGames = new Dictionary<string, BaseApp>();
        /// <summary>
        /// The same list object for the model's lifetime; it is saved to the ChooseExeApps
        /// preference after every change.
        /// </summary>
        private readonly List<BaseApp> m_chosenExeApps;
        /// <summary>
        /// When true, apps whose names are in DefaultApps are left out of FilteredApps.
        /// </summary>
        private bool m_hideSystemApps;

        public PackageModel()
        {
            // Loaded before the first scan, so the picked executables appear in the first filtered
            // list.
            m_chosenExeApps = LoadChosenExeApps();

            View.AddGameCheckboxChanged += (o, e) =>
            {
                m_hideSystemApps = e.Enabled;
                UpdateFilteredApps();
            };

            View.AddGameFilterChanged += (o, e) =>
            {
                // A null filter is stored as empty, which shows every app.
                SearchString = e.Filter ?? "";
                UpdateFilteredApps();
            };

            // A refresh starts another background scan, whereas adding or removing a chosen
            // executable updates the list at once.
            View.RefreshLibraryClicked += (o, e) => ScanInstalledApps();
            View.AddAppToLibraryList += (o, e) => AddChosenExe(e);
            View.RemoveAppFromLibraryList += (o, e) => RemoveChosenExe(e);

            ScanInstalledApps();
        }

        public bool IsAppListEmpty() => FilteredApps.Count == 0;

        /// <summary>
        /// The installed Steam game with this app id, or null.
        /// </summary>
        public BaseApp GetAppForSteamGame(string appId) => m_steamGames.TryGetValue(appId, out var app) ? app : null;

        /// <summary>
        /// The package family name of the packaged app with this name, or null.
        /// </summary>
        public string GetPackageStringForLaunch(string title) => m_packagedApps.FirstOrDefault(app => app.Name == title)?.FamilyName;

        /// <summary>
        /// Looks for installed apps away from the UI thread, then shows them there and raises
        /// PackageScanComplete.
        /// </summary>
        private void ScanInstalledApps()
        {
            Task.Run(() =>
            {
                var packagedApps = FindPackagedApps();
                var steamGames = FindSteamGames(out bool isSteamInstalled);

                // All four fields are set before UpdateFilteredApps and PackageScanComplete run,
                // all on that queue's thread.
                Globals.mainThreadQueue.TryEnqueue(() =>
                {
                    m_packagedApps = packagedApps;
                    m_steamGames = steamGames;
                    SteamLibraryGames = steamGames.Keys.ToList();
                    IsSteamInstalled = isSteamInstalled;
                    UpdateFilteredApps();
                    Controller.PackageScanComplete?.Invoke(this, EventArgs.Empty);
                });
            });
        }

        private static List<PackagedApp> FindPackagedApps()
        {
            var apps = new List<PackagedApp>();
            try
            {
                // An empty user id asks for the current user's packages.
                foreach (var package in new PackageManager().FindPackagesForUser(""))
                {
                    // Framework and resource packages are skipped; a package adds one entry per
                    // app list entry, so one package may appear under several display names.
                    if (package.IsFramework || package.IsResourcePackage)
                    {
                        continue;
                    }
                    foreach (var entry in package.GetAppListEntries())
                    {
                        apps.Add(new PackagedApp(package, entry.DisplayInfo.DisplayName));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Get.Error("Listing the installed packages failed: {0}", ex.Message);
            }
            return apps;
        }

        /// <summary>
        /// Steam, a 32-bit program, keeps its install path and one uninstall entry per game in the
        /// 32-bit registry view.
        /// </summary>
        private static Dictionary<string, BaseApp> FindSteamGames(out bool isSteamInstalled)
        {
            var games = new Dictionary<string, BaseApp>();
            isSteamInstalled = false;
            try
            {
                using var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                using (var steam = localMachine.OpenSubKey(SteamRegPath))
                {
                    // A missing Steam key gives null here, and so false.
                    isSteamInstalled = steam?.GetValue("InstallPath") != null;
                }

                using var uninstall = localMachine.OpenSubKey(UninstallRegPath);
                // This takes Globals.steamUninstallBaseRegPath to be the uninstall path, a
                // separator and then a prefix; for an entry named that prefix followed by 440, the
                // app id is 440.
                string steamAppPrefix = Globals.steamUninstallBaseRegPath.Substring(UninstallRegPath.Length + 1);
                // A missing uninstall key yields no entries instead of an exception.
                foreach (var entryName in uninstall?.GetSubKeyNames() ?? Array.Empty<string>())
                {
                    if (!entryName.StartsWith(steamAppPrefix, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    string appId = entryName.Substring(steamAppPrefix.Length);
                    using var entry = localMachine.OpenSubKey(Globals.steamUninstallBaseRegPath + appId);
                    // Entries without a non-empty DisplayName string are skipped; a repeated app
                    // id keeps the last entry read.
                    if (entry?.GetValue("DisplayName") is string name && !string.IsNullOrEmpty(name))
                    {
                        games[appId] = new BaseApp { Name = name, Location = GameCover.SteamLaunchPrefix + appId };
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Get.Error("Listing the Steam games failed: {0}", ex.Message);
            }
            return games;
        }

        /// <summary>
        /// Packaged apps come first, then Steam games, then chosen executables; OrderBy is stable,
        /// so apps with equal names keep this order.
        /// </summary>
        private IEnumerable<BaseApp> AllApps() => m_packagedApps.Concat(m_steamGames.Values).Concat(m_chosenExeApps);

        private void UpdateFilteredApps()
        {
            // Example: with the search "ga" and hiding on, an app named "Game" is kept unless
            // DefaultApps holds "Game"; both the match and the sort ignore case in the current
            // culture.
            var shown = AllApps()
                .Where(app => (!m_hideSystemApps || !DefaultApps.Contains(app.Name)) &&
                              (SearchString.Length == 0 || app.Name.Contains(SearchString, StringComparison.CurrentCultureIgnoreCase)))
                .OrderBy(app => app.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            FilteredApps.Clear();
            foreach (var app in shown)
            {
                // ChooseExe marks the entries that came from the chosen executables list.
                var info = new ViewAppInfo
                {
                    Name = app.Name,
                    Location = app.Location,
                    ChooseExe = m_chosenExeApps.Contains(app),
                    IsPackagedApp = app is PackagedApp,
                };
                // Apps without a logo keep the thumbnail's default source.
                if (app is PackagedApp { Logo: not null } packagedApp)
                {
                    info.ThumbnailIcon.UriSource = packagedApp.Logo;
                }
                FilteredApps.Add(info);
            }
        }

        /// <summary>
        /// Paths compare ordinally ignoring case, so C:\Games\x.exe and c:\games\X.EXE count as the
        /// same file.
        /// </summary>
        private static bool SameLocation(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// An executable picked in the dialog joins the list unless the library or the list already
        /// has it; either way the dialog is told what to select and which warning to show. The
        /// dialog clears its search box for the pick, so the search is cleared here too.
        /// </summary>
        private void AddChosenExe(LibraryAppArgs e)
        {
            string warning = "";
            bool newInsert = false;
            // The library is checked first, so a file that is both in the library and offered gets
            // the library warning.
            if (Models.Manager.GameModel.GameCovers.Any(game => SameLocation(game.AppLocation, e.Location)))
            {
                warning = Strings.ALREADY_IN_LIBRARY;
            }
            else if (AllApps().Any(app => SameLocation(app.Location, e.Location)))
            {
                warning = Strings.ALREADY_EXISTS;
            }
            else
            {
                m_chosenExeApps.Add(new BaseApp { Name = e.Name, Location = e.Location });
                SaveChosenExeApps();
                newInsert = true;
            }

            // With the search cleared, the index is found among every shown app. It is -1 when no
            // shown app has that location, such as a library game that is not offered here or one
            // hidden as a system app.
            SearchString = "";
            UpdateFilteredApps();
            var selected = FilteredApps.FirstOrDefault(app => SameLocation(app.Location, e.Location));
            View.LibraryListSelectionChange?.Invoke(this, new LibraryAppSelectionChangeArgs
            {
                WarningText = warning,
                NewInsert = newInsert,
                SelectedItemIndex = selected == null ? -1 : FilteredApps.IndexOf(selected),
            });
        }

        private void RemoveChosenExe(LibraryAppArgs e)
        {
            // Removes every entry with that location; when none matched, nothing is saved or
            // rebuilt.
            if (m_chosenExeApps.RemoveAll(app => SameLocation(app.Location, e.Location)) > 0)
            {
                SaveChosenExeApps();
                UpdateFilteredApps();
            }
        }

        private static List<BaseApp> LoadChosenExeApps()
        {
            // A missing or empty preference gives an empty list.
            string saved = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.ChooseExeApps);
            if (!string.IsNullOrEmpty(saved))
            {
                try
                {
                    // A JSON null also gives an empty list; unreadable JSON is logged, gives an
                    // empty list and is overwritten by the next save.
                    return JsonConvert.DeserializeObject<List<BaseApp>>(saved) ?? new List<BaseApp>();
                }
                catch (Exception ex)
                {
                    Logger.Get.Error("Error reading the chosen executables: {0}", ex.Message);
                }
            }
            return new List<BaseApp>();
        }

        private void SaveChosenExeApps()
        {
            // The whole list is serialized and stored on each save.
            Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.ChooseExeApps, JsonConvert.SerializeObject(m_chosenExeApps));
        }
    }
}
