/*
 * Holds the game library behind the views. Once the core signals it is initialized, the saved
 * cover list is read from preferences, a backend app profile is requested for each cover, and the
 * filtered Library and LibraryListView collections are built. Most behaviour is wired as
 * constructor handlers that react to view events (select, add, remove, launch, search, filter,
 * favorites, optimize) and raise controller events back. Adding, removing and changed saves
 * complete asynchronously: the backend's completion arrives in CoreBackend_RaiseUIEvent, is posted
 * to the main thread and re-raised as ProfileCheckComplete, which one-shot handlers match by
 * profile name. GameCovers is the master list with a fixed head entry at index 0, and RecordGames
 * writes it back as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Dispatching;
using CoreInterface;
using SnapdragonControl.Events;
using EvviZa;
using Newtonsoft.Json;
using EvviZa.SupportedGames.Common;
using Windows.Storage;



namespace SnapdragonControl
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bindings refresh when a collection or string property
    /// is replaced. GameCovers is a plain List, so edits to it notify nothing until Library or
    /// LibraryListView is rebuilt.
    /// </summary>
    public class GameModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for SelectedGame. It is read by the launch, save, setting and optimize
        /// paths, and set by the selection, add and remove handlers.
        /// </summary>
        private GameCover m_selectedGame;
        public GameCover SelectedGame { get { return m_selectedGame; } }
        /// <summary>
        /// Always replaced by a new collection, never edited, so each rebuild must be followed by a
        /// LibraryListView notification. It holds GameCovers minus its first entry, or a
        /// title-filtered subset of that after a details-page search.
        /// </summary>
        public ObservableCollection<GameCover> LibraryListView { get; private set; } = new ObservableCollection<GameCover>();
        /// <summary>
        /// The library page's view: GameCovers after the search, category filter and sort, with
        /// GameCovers[0] put back in front. Only ApplyGameLibraryFilters rebuilds it.
        /// </summary>
        public ObservableCollection<GameCover> Library { get; private set; } = new ObservableCollection<GameCover>();
        /// <summary>
        /// Edited in place. It is filled at load from covers whose IsFavoriteVisible is Visible,
        /// then kept in step by AddGameToFavorites, RemoveGameFromFavorites and the Remove
        /// operation.
        /// </summary>
        public ObservableCollection<GameCover> Favorites { get; private set; } = new ObservableCollection<GameCover>();
        /// <summary>
        /// Bound count text such as "(2)", written only by UpdateAppProfileCountStr. The setter
        /// raises a notification even when the value is unchanged.
        /// </summary>
        public string FavoritesCountStr 
        { 
            get => m_favoritesCountStr; 
            set
            {
                m_favoritesCountStr = value;
                RaisePropertyChanged("FavoritesCountStr");
            }
        }
        public string GamesAppsCountStr 
        { 
            get => m_gamesAppsCountStr; 
            set
            {
                m_gamesAppsCountStr = value;
                RaisePropertyChanged("GamesAppsCountStr");
            }
        }
        /// <summary>
        /// Search text for the library page. Null or empty input is stored as "", so the filter
        /// only needs to test for empty.
        /// </summary>
        public string SearchString { get { return m_searchString; } }
        /// <summary>
        /// Master list in stored order. Index 0 is treated as a fixed head: new covers go to index
        /// 1, the library view re-inserts entry 0 first, and counts subtract one for it.
        /// </summary>
        public List<GameCover> GameCovers { get; private set; } = new List<GameCover>();
        /// <summary>
        /// Counts covers added successfully during this session. It is only ever incremented, in
        /// the add handler.
        /// </summary>
        public int NewGameCoverCount { get; private set; } = 0;
        public bool ShowFavEnabled { get; private set; } = true;
        public bool ShowGamesAppsEnabled { get; private set; } = true;
        /// <summary>
        /// Category and sort flags read by ApplyGameLibraryFilters. A successful add resets them to
        /// FilterAll.
        /// </summary>
        public GameModelFilters GameFilters { get; private set; } = new GameModelFilters();
        /// <summary>
        /// Label text for the current category and sort. It is updated only when a matching branch
        /// in ApplyGameLibraryFilters runs.
        /// </summary>
        public string DisplayFilterText { get; private set; } = Strings.FILTER_ALL;
        public string DisplaySortText { get; private set; } = Strings.SORT_LAST_MODIFIED;

        /// <summary>
        /// Maps a cover's app id to the cover, so a metadata download can find the cover whose icon
        /// it belongs to. Covers without an app id are not listed.
        /// </summary>
        private Dictionary<string, GameCover> m_gamesCoverLookup = new Dictionary<string, GameCover>();
        private string m_favoritesCountStr = "";
        private string m_gamesAppsCountStr = "";
        private string m_searchString = "";
        /// <summary>
        /// App ids for which a cover was auto-created and its profile is still pending. This keeps
        /// repeated metadata events for the same id from creating the cover twice.
        /// </summary>
        private List<string> m_gamesProfileRequestList = new List<string>();
        
        /// <summary>
        /// Operations on GameCovers handled by UpdateGameInGameCovers. Both inserting and moving
        /// target index 1, behind the fixed head entry.
        /// </summary>
        public enum GameCoverOp : int
        {
            InsertFirst,
            Remove,
            MoveToFirst
        }
       
        /// <summary>
        /// initializeIcons is captured by the handlers and passed to each GameCover built here: the
        /// default add entry and auto-created covers from metadata downloads.
        /// </summary>
        public GameModel(bool initializeIcons = true)
        {
            // Loading waits for the core's Initialized event, because each saved cover immediately
            // asks the backend to create its app profile.
            Events.Core.Initialized += (o, e) =>
            {
                // Retrieve game library
                string games = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.Games);
                // With nothing saved, GameCovers stays as the empty list it was created with, and
                // the default entry below is used.
                if (!String.IsNullOrEmpty(games))
                {
                    try
                    {
                        // Replaces the whole list only if parsing succeeds. The Sort that follows
                        // uses GameCover's own comparison, so the stored order is whatever that
                        // comparison gives.
                        GameCovers = JsonConvert.DeserializeObject<List<GameCover>>(games);
                        GameCovers.Sort();
                    }
                    catch (Exception ex)
                    {
                        // A parse failure is only logged and leaves GameCovers as it was, normally
                        // empty, so the default entry below takes over.
                        Logger.Get.Error("Error reading saved games: {0}", ex.Message);
                    }
                }

                // Default list
                if (GameCovers.Count == 0)
                {
                    GameCovers.Add(new GameCover(Strings.ADD_NEW_GAME, "", false, GameCover.CreationMethod.None, initializeIcons));
                }

                // Initialize games list
                foreach (GameCover gc in GameCovers)
                {
                    // The add entry gets no lookup entry, no favorite and no backend profile.
                    if (!gc.IsAddButton())
                    {
                        string steamAppId = gc.GetAppId();
                        if (!String.IsNullOrEmpty(steamAppId))
                        {
                            // Dictionary.Add is used here, whereas InsertFirst later assigns
                            // through the indexer and replaces any entry already under that id.
                            m_gamesCoverLookup.Add(steamAppId, gc);
                        }

                        // Favorites is rebuilt from each cover's saved flag, not stored
                        // separately.
                        if (gc.IsFavoriteVisible == Visibility.Visible)
                        {
                            Favorites.Add(gc);
                        }

                        // The second argument is true only for covers that have no profile file
                        // recorded yet; the other save paths pass doCreate: true every time.
                        CoreBackendWrapper.CoreBackend.CreateAppProfile(gc.ConvertToAppProfile(), String.IsNullOrEmpty(gc.ProfileFile));
                    }
                }

                // Counts must be set before the views are built, and both must be done before
                // GameCoversInitComplete tells listeners the lists are ready.
                UpdateAppProfileCountStr();
                ApplyGameLibraryFilters();

                // The optimizability check needs game settings. If they are not loaded yet, the
                // GameSettingsInitComplete handler runs ProcessSupportedGames later instead, so
                // either load order works.
                if (Models.Manager.GameSettingsModel.IsInitialized())
                {
                    ProcessSupportedGames();
                }

                Events.Controller.GameCoversInitComplete?.Invoke(this, EventArgs.Empty);
                Events.Controller.FavoritesGameCoverUpdated?.Invoke(this, EventArgs.Empty);
            };

            // A metadata result either updates an existing cover's icon or, when the app id is not
            // in the library, creates a cover for it. The new cover then goes through the normal
            // add path.
            Events.Controller.MetadataDownloadComplete += (o, e) =>
            {
                GameCover game = null;
                // Only covers with a non-empty app id are in this lookup, so covers without one
                // never receive icons this way.
                if (m_gamesCoverLookup.TryGetValue(e.AppID, out game))
                {
                    game.UpdateIcon(e.GameHeaderImagePath);
                }
                else
                {
                    // if no game cover found, Steam game not in library
                    if (!m_gamesProfileRequestList.Contains(e.AppID))
                    {
                        // A null result means the package model does not know this id, so no cover
                        // is made and the id is not recorded as pending.
                        BaseApp steamApp = Models.Manager.PackageModel.GetAppForSteamGame(e.AppID);
                        if (steamApp != null)
                        {
                            // The id is marked pending before GameAdded is raised. The add handler
                            // clears it once the profile result for this cover arrives, whether it
                            // succeeded or not.
                            m_gamesProfileRequestList.Add(e.AppID);
                            game = new GameCover(steamApp.Name, steamApp.Location, false, GameCover.CreationMethod.AutoCreateSteam, initializeIcons);
                            // ShowGame false routes the cover through the same duplicate check and
                            // profile creation as a user add, but never selects it.
                            Events.View.GameAdded?.Invoke(this, new GameArgs { Game = game, ShowGame = false });
                        }
                    }
                }

                // Check optimizability for Steam games too
                if (game != null && Models.Manager.GameSettingsModel.IsInitialized())
                {
                    // Here game can be a cover not yet in GameCovers, because the add handler
                    // inserts it only after its profile succeeds. Its optimization fields are
                    // therefore filled in beforehand.
                    CheckGameOptimizability(game);
                }
            };

            // Covers the case where game settings finish loading after the library.
            // CheckGameOptimizability's completed flag keeps covers already checked from being
            // checked again.
            Events.Controller.GameSettingsInitComplete += (o, args) =>
            {
                ProcessSupportedGames();
            };


            // A null game closes the detail page and clears the selection. The add entry opens the
            // add dialog. Any other cover opens the detail page and becomes the selection.
            Events.View.GameSelectionChanged += (o, e) =>
            {
                // Hide detail page if no game is specified
                if (e.Game == null)
                {
                    Events.Controller.ShowGameDetailPage?.Invoke(this, new VisibleArgs { Vis = Visibility.Collapsed });
                    // The detail page's LeavePage comes after the posted navigation, when no game
                    // is selected any more, so the game is saved here.
                    if (m_selectedGame != null)
                    {
                        SaveModifiedGames(m_selectedGame);
                    }
                    m_selectedGame = null;
                    RaisePropertyChanged("SelectedGame");
                }
                else
                {
                    if (!e.Game.IsAddButton())
                    {
                        Events.Controller.ShowGameDetailPage?.Invoke(this, new VisibleArgs { Vis = Visibility.Visible });
                        m_selectedGame = e.Game;
                        RaisePropertyChanged("SelectedGame");
                        // Clear is true only on selection. The save paths pass false after writing
                        // a game.
                        Events.Controller.InvalidateSettings?.Invoke(this, new InvalidateSettingsArgs { Clear = true });
                        
                        // The on-disk optimization state can change while another game is shown,
                        // so it is reread each time a game is selected.
                        RefreshSelectedGameOptimizationSettings("game selection changed");
                    }
                    else
                    {
                        // Choosing the add entry does not change m_selectedGame, so the earlier
                        // game stays selected.
                        Events.Controller.ShowAddGameDialog?.Invoke(this, EventArgs.Empty);
                    }
                }
            };

            Events.View.GameAdded += (o, e) =>
            {
                // Initialize runs before the duplicate check, including for covers that are then
                // dropped as duplicates.
                e.Game.Initialize();

                // Check if game is already in the library
                IEnumerable<GameCover> gamesFound = GameCovers.Where(x => x.Title == e.Game.Title && x.AppLocation == e.Game.AppLocation);
                // A duplicate has the same Title and AppLocation. The existing cover is kept and
                // no profile request is sent.
                if (gamesFound.Count() > 0)
                {
                    // The cover already listed is selected, if the library view shows it.
                    if (e.ShowGame && Library.Contains(gamesFound.First()))
                    {
                        m_selectedGame = gamesFound.First();
                        Events.Controller.SelectGameInLibrary?.Invoke(this, new SelectGameArgs { Index = Library.IndexOf(m_selectedGame) });
                    }

                    // Returning here also skips the pending-id cleanup. For an auto-created
                    // duplicate, its app id stays in m_gamesProfileRequestList.
                    return;
                }

                // Add button clicked, add new game
                EventHandler<ProfileCheckCompleteArgs> onAddProfileChecked = null;
                // The handler is stored in a variable so it can unsubscribe itself. It ignores
                // results for other profiles, so concurrent adds, removes and saves do not
                // complete this one.
                onAddProfileChecked = (sender, args) =>
                {
                    if (!e.Game.IsProfileOf(args.AppName))
                    {
                        return;
                    }
                    Events.Controller.ProfileCheckComplete -= onAddProfileChecked;
                    if (!args.Success)
                    {
                        Events.Controller.ShowMessageDialog?.Invoke(this, new ShowMessageDialogArgs
                        {
                            Content = "An error occurred while adding " + e.Game.Title + " to the list."
                        });
                    }
                    else
                    {
                        // Filters and search are cleared before the insert because InsertFirst
                        // rebuilds Library. The new cover then shows up, so Library.Contains below
                        // can find it.
                        GameFilters.UpdateFilters(GameLibraryFilterChanges.FilterAll);
                        m_searchString = "";

                        // Places the cover at index 1, registers its app id, refreshes counts and
                        // rebuilds the views. It does not persist; the list is written once
                        // WriteAppProfileFile records the profile file.
                        UpdateGameInGameCovers(GameCoverOp.InsertFirst, e.Game);
                        ++NewGameCoverCount;

                        Events.Controller.SendGameProfileTelemetry?.Invoke(this, new GameArgs()
                        {
                            Game = e.Game,
                            ShowGame = false
                        });

                        // Selects the new cover only when the caller asked for it and it survived
                        // the rebuild. Auto-created covers pass ShowGame false and are never
                        // selected.
                        if (e.ShowGame && Library.Contains(e.Game))
                        {
                            m_selectedGame = e.Game;

                            Events.Controller.InvalidateSettings?.Invoke(this, new InvalidateSettingsArgs { Clear = false });
                            Events.Controller.SelectGameInLibrary?.Invoke(this, new SelectGameArgs { Index = Library.IndexOf(e.Game) });
                        }
                    }


                    // Runs for success and failure alike, so a failed auto-add can be retried on a
                    // later metadata event for the same id.
                    if (m_gamesProfileRequestList.Contains(e.Game.GetAppId()))
                    {
                        m_gamesProfileRequestList.Remove(e.Game.GetAppId());
                    }
                };
                // Subscribed before the request is sent, so the handler is in place before any
                // completion for this profile is raised.
                Events.Controller.ProfileCheckComplete += onAddProfileChecked;
                
                CoreBackendWrapper.CoreBackend.CreateAppProfile(e.Game.ConvertToAppProfile(), true);
            };


            // The cover is removed from all lists once the backend answers, even if deletion
            // failed; a failure is only logged.
            Events.View.GameRemoved += (o, e) =>
            {
                EventHandler<ProfileCheckCompleteArgs> onRemoveProfileChecked = null;
                onRemoveProfileChecked = (sender, args) =>
                {
                    // Matches by profile name, so only the deletion result for this game ends this
                    // handler.
                    if (!e.Game.IsProfileOf(args.AppName))
                    {
                        return;
                    }
                    Events.Controller.ProfileCheckComplete -= onRemoveProfileChecked;
                    if (!args.Success)
                    {
                        Logger.Get.Error("An error occurred removing the profile for '{0}'", e.Game.Title);
                    }

                    // Removal also drops the cover from Favorites and the app-id lookup, and
                    // rebuilds counts and views.
                    UpdateGameInGameCovers(GameCoverOp.Remove, e.Game);

                    // User removed the selected game from the library
                    if (e.Game == m_selectedGame)
                    {
                        Events.Controller.ShowGameDetailPage?.Invoke(this, new VisibleArgs { Vis = Visibility.Collapsed });
                        m_selectedGame = null;
                    }

                    // Persists the list without the removed cover. The Remove operation itself
                    // writes nothing.
                    RecordGames();
                };
                Events.Controller.ProfileCheckComplete += onRemoveProfileChecked;

                // Deletion is keyed by AppKey, which WriteAppProfileFile sets once the backend has
                // reported the profile.
                CoreBackendWrapper.CoreBackend.DeleteAppProfile(e.Game.AppKey);
            };

            // Launching is deferred until the selected game's settings are saved:
            // LaunchCheckComplete starts the process once its profile result arrives.
            Events.View.LaunchClicked += (o, e) =>
            {
                if (SelectedGame == null)
                {
                    Logger.Get.Error("No game selected, unable to launch");
                    return;
                }

                // Updates the cover before the save, so whatever Touch changes is part of what
                // SaveModifiedGames writes.
                SelectedGame.Touch();
                // Must be subscribed before SaveModifiedGames. When nothing changed, that method
                // raises ProfileCheckComplete synchronously, and a later subscription would miss
                // it, so the game would never launch.
                Events.Controller.ProfileCheckComplete += LaunchCheckComplete;
                SaveModifiedGames(m_selectedGame);
            };

            // Only setting keys the selected game already has are written, so unknown names from
            // the view are ignored.
            Events.View.SettingChanged += (o, args) =>
            {
                if (args.Type == ComboSetting.SettingType.GameSetting)
                {
                    if (m_selectedGame != null && m_selectedGame.Settings.ContainsKey(args.Name))
                    {
                        // Any value starting with UNIVERSAL_SETTING is stored as exactly that
                        // marker, dropping whatever text follows it.
                        string settingValue = args.Value.StartsWith(Strings.UNIVERSAL_SETTING) ? Strings.UNIVERSAL_SETTING : args.Value;

                        // Frame rate values are stored with a unit. For example "60" becomes "60
                        // fps", while "60 FPS" is kept as is because the check ignores case; the
                        // default and universal markers are left unchanged.
                        if ( args.Name == Strings.FRAME_RATE_CAP && 
                             settingValue != Strings.APPLICATION_DEFAULT &&
                             settingValue != Strings.UNIVERSAL_SETTING && 
                             !settingValue.Contains("fps", StringComparison.OrdinalIgnoreCase) )
                        {
                            settingValue = args.Value + " fps";
                        }
                        m_selectedGame.Settings[args.Name] = settingValue;
                    }
                }
            };

            // Leaving either settings page writes the selected game. SaveModifiedGames decides
            // whether a new profile is needed.
            Events.View.LeavePage += (o, args) =>
            {
                if (args.PageType == typeof(GPUSettingsPage) || args.PageType == typeof(GameDetailPage))
                {
                    if (m_selectedGame != null)
                    {
                        SaveModifiedGames(m_selectedGame);
                    }
                }
            };

            // Saves on window close too, because LeavePage may not run for the page open at that
            // moment.
            Events.View.WindowClosed += (object sender, EventArgs e) =>
            {
                if (m_selectedGame != null)
                {
                    SaveModifiedGames(m_selectedGame);
                }
            };

            // Changes only the library page's search; the details-page dropdown is handled
            // separately below.
            Events.View.GameLibrarySearchChanged += (o, e) =>
            {
                if (String.IsNullOrEmpty(e.Filter))
                {
                    m_searchString = "";
                }
                else
                {
                    m_searchString = e.Filter;
                }

                ApplyGameLibraryFilters();
            };

            // Filters only LibraryListView for the details page. It leaves m_searchString and
            // Library untouched, so the library page keeps its own search.
            Events.View.GameDetailsSearchChanged += (o, e) =>
            {
                if (String.IsNullOrEmpty(e.Filter))
                {
                    if (GameCovers.Count > 1)
                    {
                        // An empty filter restores every entry but the head. With only the head
                        // present the list keeps its current contents.
                        LibraryListView = new ObservableCollection<GameCover>(GameCovers.GetRange(1, GameCovers.Count - 1));
                        RaisePropertyChanged("LibraryListView");
                    }
                }
                else
                {
                    // Remove dupe
                    List<GameCover> libraryList = new List<GameCover>();
                    // This search filters the whole library except the add button, so a broader
                    // search brings back games an earlier one removed.
                    libraryList = GameCovers.Skip(1).Where(x => !GameCovers.Any(y => y.Equals(x.Title)) && x.Title.Contains(e.Filter, StringComparison.InvariantCultureIgnoreCase)).ToList();

                    // A new collection is assigned rather than edited, so a notification must
                    // follow for bindings to pick it up.
                    LibraryListView = new ObservableCollection<GameCover>(libraryList);
                    RaisePropertyChanged("LibraryListView");
                }
            };


            Events.View.FavoriteAdded += (o, args) =>
            {
                AddGameToFavorites(args.Game);
            };


            Events.View.FavoriteRemoved += (o, args) =>
            {
                RemoveGameFromFavorites(args.Game);
            };

            // Stores the new flags, then rebuilds Library and the label texts from them.
            Events.View.GameLibraryFilterChanged += (o, args) =>
            {
                GameFilters.UpdateFilters(args.Filters);
                ApplyGameLibraryFilters();
            };

            // Toggles the selected game between optimized and restored, going by its recorded
            // state. The cover's state changes only when GameSettingsModel reports success.
            Events.View.OptimizeGameClicked += (o, args) =>
            {
                if (m_selectedGame != null && m_selectedGame.IsOptimizable)
                {
                    bool success = false;
                    // Any state other than Optimized counts as not yet optimized and leads to
                    // OptimizeGame.
                    if (m_selectedGame.GameOptimizationState == GameCover.OptimizationState.Optimized)
                    {
                        success = Models.Manager.GameSettingsModel.RestoreGame(m_selectedGame.Title);
                        if (success)
                        {
                            m_selectedGame.GameOptimizationState = GameCover.OptimizationState.Optimizable;
                            Logger.Get.Info("Successfully reverted game: " + m_selectedGame.Title);
                        }
                        else
                        {
                            Logger.Get.Warning("Failed to revert game: " + m_selectedGame.Title);
                        }
                    }
                    else
                    {
                        success = Models.Manager.GameSettingsModel.OptimizeGame(m_selectedGame.Title);
                        if (success)
                        {
                            m_selectedGame.GameOptimizationState = GameCover.OptimizationState.Optimized;
                            Logger.Get.Info("Successfully optimized game: " + m_selectedGame.Title);
                        }
                        else
                        {
                            Logger.Get.Warning("Failed to optimize game: " + m_selectedGame.Title);
                        }
                    }
                    
                    // After a successful change the values are reread so the detail page shows
                    // what is now on disk.
                    if (success)
                    {
                        Models.Manager.GameSettingsModel.RefreshOptimizedSettingsForGame(m_selectedGame.Title);
                    
                        var optimizedSettings = Models.Manager.GameSettingsModel.GetOptimizedSettingsForGame(m_selectedGame.Title);
                        if (optimizedSettings != null)
                        {
                            // Copies fresh values into the existing setting objects by name.
                            // Settings missing from the fresh data keep their old values, and new
                            // names are not added.
                            foreach (var setting in m_selectedGame.OptimizedSettings)
                            {
                                if (optimizedSettings.ContainsKey(setting.SettingName))
                                {
                                    var freshSetting = optimizedSettings[setting.SettingName];
                                    setting.CurrentValue = freshSetting.CurrentValue;
                                    setting.OptimizedValue = freshSetting.OptimizedValue;
                                }
                            }
                            
                            RaisePropertyChanged("SelectedGame");
                        }
                        
                        // Persists the new optimization state with the rest of the list.
                        RecordGames();
                    }
                }
            };

            // Page load and the refresh button both reread the on-disk settings, since the config
            // files can change outside this app.
            Events.View.GameDetailsPageLoaded += (o, args) =>
            {
                RefreshSelectedGameOptimizationSettings("page load");
            };

            Events.View.RefreshGameSettingsClicked += (o, args) =>
            {
                RefreshSelectedGameOptimizationSettings("refresh button click");
            };

            CoreBackendWrapper.CoreBackend.RaiseUIEvent += CoreBackend_RaiseUIEvent;
        }


        /// <summary>
        /// Rebuilds Library in four steps: search, category filter, sort, then GameCovers[0] put
        /// back in front. For example, with [Add, A (Steam), B] and only SelectGames set, the
        /// filter keeps [A] and Library becomes [Add, A]. If neither category flag is set, only the
        /// head entry remains and DisplayFilterText keeps its previous value.
        /// </summary>
        public void ApplyGameLibraryFilters()
        {
            List<GameCover> filtered = new List<GameCover>();
            List<GameCover> sortedGames = new List<GameCover>();

            // An empty search keeps every cover for the category step.
            if (String.IsNullOrEmpty(m_searchString))
            {
                filtered = GameCovers.ToList();
            }
            else
            {
                // Title matching ignores case and culture, so "port" matches "Portal".
                filtered = GameCovers.Where(x => !GameCovers.Any(y => y.Equals(x.Title)) && x.Title.Contains(m_searchString, StringComparison.InvariantCultureIgnoreCase)).ToList();
            }

            // Filter Games/Software
            if (GameFilters.SelectGames && GameFilters.SelectSoftware)
            {
                // The all and software branches drop the add entry explicitly, because it is
                // re-added in front after sorting.
                sortedGames = filtered.Where(x => !x.IsAddButton()).ToList();
                DisplayFilterText = Strings.FILTER_ALL;
            }
            else if (GameFilters.SelectGames)
            {
                // The games category is decided only by IsSteam.
                sortedGames = filtered.Where(x => x.IsSteam).ToList();
                DisplayFilterText = Strings.FILTER_GAMES;
            }
            else if (GameFilters.SelectSoftware)
            {
                sortedGames = filtered.Where(x => !x.IsSteam && !x.IsAddButton()).ToList();
                DisplayFilterText = Strings.FILTER_SOFTWARE;
            }

            // Sort
            if (GameFilters.SortByLastPlayed)
            {
                // With no sort flag set, the order from GameCovers is kept and DisplaySortText is
                // left unchanged.
                sortedGames = sortedGames.OrderByDescending(x => x.TimeLastModified).ToList();
                DisplaySortText = Strings.SORT_LAST_MODIFIED;
            }
            else if (GameFilters.SortAlphabetical)
            {
                sortedGames = sortedGames.OrderBy(x => x.Title).ToList();
                DisplaySortText = Strings.SORT_ALPHABETICAL;
            }
            else if (GameFilters.SortByCreationDate)
            {
                sortedGames = sortedGames.OrderBy(x => x.TimeProfileCreated).ToList();
                DisplaySortText = Strings.SORT_DATE_ADDED;
            }

            RaisePropertyChanged("DisplayFilterText");
            RaisePropertyChanged("DisplaySortText");

            // The head entry is inserted whether or not it matched the search, so it always leads
            // Library while GameCovers is non-empty.
            if (GameCovers.Count > 0)
            {
                sortedGames.Insert(0, GameCovers.First());
            }

            // Replacing the collection, not editing it, is why the property notification is
            // needed.
            Library = new ObservableCollection<GameCover>(sortedGames);
            RaisePropertyChanged("Library");

            // Display all games in details page dropdowns, none once the last game is removed
            if (GameCovers.Count > 0)
            {
                // GetRange(1, Count - 1) on a one-entry list gives an empty range, so the dropdown
                // empties once the last game is removed.
                LibraryListView = new ObservableCollection<GameCover>(GameCovers.GetRange(1, GameCovers.Count - 1));
                RaisePropertyChanged("LibraryListView");
            }
        }


        /// <summary>
        /// Both counts are derived, not stored. For example, 4 covers and 2 favorites give
        /// FavoritesCountStr "(2)" and GamesAppsCountStr "(3)", because the head entry is not
        /// counted.
        /// </summary>
        private void UpdateAppProfileCountStr()
        {
            FavoritesCountStr = "(" + Favorites.Count.ToString() + ")";

            GamesAppsCountStr = "(" + (GameCovers.Count - 1).ToString() + ")";
        }


        /// <summary>
        /// Applies one list change, then refreshes the counts and rebuilds the views. It does not
        /// persist; callers call RecordGames where needed.
        /// </summary>
        private void UpdateGameInGameCovers(GameCoverOp op, GameCover gameCover)
        {
            // The time stamp is set for every operation, including Remove, before the switch runs.
            gameCover.TimeLastModified = DateTime.Now;

            switch (op)
            {
                case GameCoverOp.InsertFirst:
                    // Index 1 keeps the head entry at index 0, so a new game shows first among
                    // games in the stored order.
                    GameCovers.Insert(1, gameCover);

                    string gameAppId = gameCover.GetAppId();
                    if (!String.IsNullOrEmpty(gameAppId))
                    {
                        m_gamesCoverLookup[gameAppId] = gameCover;
                    }

                    break;
                case GameCoverOp.Remove:
                    GameCovers.Remove(gameCover);
                    // Removing from Favorites and the lookup here keeps them in step with
                    // GameCovers, so no list still refers to a removed cover.
                    m_gamesCoverLookup.Remove(gameCover.GetAppId());

                    Favorites.Remove(gameCover);
                    Events.Controller.FavoritesGameCoverUpdated?.Invoke(this, EventArgs.Empty);

                    break;
                case GameCoverOp.MoveToFirst:
                    // Reorder game library so the game that was previously selected is first
                    int gameCoverSelectedIndex = GameCovers.IndexOf(gameCover);
                    // Moves the cover behind the head entry. For example, launching C in [Add, A,
                    // B, C] gives [Add, C, A, B].
                    GameCover temp = GameCovers[gameCoverSelectedIndex];
                    GameCovers.RemoveAt(gameCoverSelectedIndex);
                    GameCovers.Insert(1, temp);
                    break;
                default:
                    break;
            }

            // Runs for every operation, so Library and the count labels always follow a change
            // here.
            UpdateAppProfileCountStr();
            ApplyGameLibraryFilters();
        }


        /// <summary>
        /// Marks the given cover and adds it to Favorites, then also marks the first cover in
        /// GameCovers with the same title, which may be a separate object. It then persists the
        /// list and notifies favorites listeners.
        /// </summary>
        public void AddGameToFavorites(GameCover c)
        {
            // Sets the favorite state on the object passed in, before it is added to Favorites.
            c.SetFavorite();
            Favorites.Add(c);

            // Sync with the full list
            foreach (GameCover game in GameCovers)
            {
                // Only the first title match is updated, so a second cover with the same title
                // keeps its previous favorite state.
                if (game.Title == c.Title)
                {
                    game.SetFavorite();
                    break;
                }
            }

            UpdateAppProfileCountStr();
            RecordGames();
            Events.Controller.FavoritesGameCoverUpdated?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Mirror of AddGameToFavorites: clears the flag on the given cover and on the first cover
        /// with the same title, then refreshes counts, persists and notifies.
        /// </summary>
        public void RemoveGameFromFavorites(GameCover c)
        {
            c.ResetFavorite();
            Favorites.Remove(c);

            // Sync with the full list
            foreach (GameCover game in GameCovers)
            {
                if (game.Title == c.Title)
                {
                    game.ResetFavorite();
                    break;
                }
            }

            UpdateAppProfileCountStr();
            RecordGames();
            Events.Controller.FavoritesGameCoverUpdated?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Stores the argument as given and raises ShowFavorites so views read ShowFavEnabled
        /// again. No notification is raised for the property itself.
        /// </summary>
        public void ShowFavorites(bool hide)
        {
            ShowFavEnabled = hide;
            Events.Controller.ShowFavorites?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Stores the argument as given and raises ShowGamesApps so views read ShowGamesAppsEnabled
        /// again.
        /// </summary>
        public void ShowGamesApps(bool hide)
        {
            ShowGamesAppsEnabled = hide;
            Events.Controller.ShowGamesApps?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Runs once after the pre-launch save: it waits for the selected game's result, then
        /// unsubscribes, so profile results of other operations do not start the game.
        /// </summary>
        private void LaunchCheckComplete(object o, ProfileCheckCompleteArgs e)
        {
            // Results named for other profiles return early and leave this handler subscribed.
            if (!SelectedGame.IsProfileOf(e.AppName))
            {
                return;
            }
            Events.Controller.ProfileCheckComplete -= LaunchCheckComplete;

            if (!e.Success)
            {
                Events.Controller.ShowMessageDialog?.Invoke(this, new ShowMessageDialogArgs
                {
                    Content = "An error occurred saving settings for " + SelectedGame.Title + ".\nLaunch has been canceled."
                });
                return;
            }

            // Reorders and rebuilds the views before starting the process. The new order is
            // written on the next RecordGames call, not here.
            UpdateGameInGameCovers(GameCoverOp.MoveToFirst, SelectedGame);

            try
            {
                // Launch process; the handle is released once it has started
                using Process launchProcess = new Process();
                // Packaged apps start through PowerShell using the AppsFolder shell path built
                // from the package string. Single quotes are doubled, which is PowerShell's escape
                // inside a single-quoted string.
                if (SelectedGame.IsPackaged)
                {
                    launchProcess.StartInfo.FileName = "powershell.exe";
                    launchProcess.StartInfo.Arguments = "Start-Process shell:$('AppsFolder\\" + Models.Manager.PackageModel.GetPackageStringForLaunch(SelectedGame.Title)?.Replace("'", "''") + "!App')";
                }
                else if (SelectedGame.IsSteam)
                {
                    // Use powershell for steam games to start game in background. This ensures Snapdragon Control
                    // or any pfds does not come into focus after game launches.
                    launchProcess.StartInfo.FileName = "powershell.exe";
                    // Steam covers are started with PowerShell's start, given the stored location
                    // in single quotes with any single quote doubled.
                    launchProcess.StartInfo.Arguments = "start '" + SelectedGame.AppLocation?.Replace("'", "''") + "'";
                }
                else
                {
                    // Other apps run the executable directly, with its folder as the working
                    // directory.
                    launchProcess.StartInfo.FileName = SelectedGame.AppLocation;
                    // For "C:\Games\X\x.exe" the last backslash is at index 10, so the working
                    // directory is "C:\Games\X\". A path with no backslash gives 0, which makes
                    // the working directory empty.
                    int lastSlashInd = SelectedGame.AppLocation.LastIndexOf("\\") + 1;
                    launchProcess.StartInfo.WorkingDirectory = SelectedGame.AppLocation.Substring(0, lastSlashInd);
                }
                    
                // Hides the console window of the started process, which matters for the two
                // powershell.exe paths.
                launchProcess.StartInfo.CreateNoWindow = true;

                Logger.Get.Info("Launching '{0}' with command '{1} {2}'...", SelectedGame.Title, launchProcess.StartInfo.FileName, launchProcess.StartInfo.Arguments);
                // Any failure to start is caught below, reported in a dialog and logged, and the
                // reorder above is kept.
                launchProcess.Start();
            }
            catch (Exception ex)
            {
                Events.Controller.ShowMessageDialog?.Invoke(this, new ShowMessageDialogArgs
                {
                    Content = "Unable to launch " + SelectedGame.Title + "."
                });

                Logger.Get.Error("Error launching '{0}': {1}", SelectedGame.Title, ex.Message);
            }
        }


        // Save config for specific game
        private void SaveModifiedGames(GameCover game)
        {
            // When no setting changed, no profile is created: the list is persisted and a
            // successful result is raised at once, so a waiting launch goes ahead without a
            // backend round trip.
            if (!Models.Manager.GPUSettingsModel.SelectedGameSettingsChanged())
            {
                RecordGames();
                Events.Controller.InvalidateSettings?.Invoke(this, new InvalidateSettingsArgs { Clear = false });
                // Named for this game, so a game still waiting for its own profile does not take it.
                Events.Controller.ProfileCheckComplete?.Invoke(this, new ProfileCheckCompleteArgs { Success = true, AppName = game.AppKey });
                return;
            }

            // Only a real change updates TimeLastModified, which the last-played sort uses.
            game.TimeLastModified = DateTime.Now;
            // Here the completion comes later through CoreBackend_RaiseUIEvent, so a pending
            // launch waits for the backend's answer, and a failure cancels it.
            CoreBackendWrapper.CoreBackend.CreateAppProfile(game.ConvertToAppProfile(), doCreate: true);
            RecordGames();
            // The saved game's settings become the snapshot that later changes are compared with.
            Events.Controller.InvalidateSettings?.Invoke(this, new InvalidateSettingsArgs { Clear = false });

            Events.Controller.SendGameProfileTelemetry?.Invoke(this, new GameArgs()
            {
                Game = game,
                ShowGame = false
            });
        }


        private void RecordGames()
        {
            // Each call writes the whole list as JSON.
            string games = JsonConvert.SerializeObject(GameCovers);
            // Writes to the same preference that the Initialized handler reads at startup.
            Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.Games, games);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name; it does nothing when no one is
        /// subscribed.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }


        /// <summary>
        /// Backend completions are posted to the main thread queue, so ProfileCheckComplete
        /// handlers and the list and collection changes they make run on the UI thread.
        /// </summary>
        private void CoreBackend_RaiseUIEvent(object sender, UIEvent uiEvent)
        {
            Globals.mainThreadQueue.TryEnqueue(() =>
            {
                // Create and delete completions both become ProfileCheckComplete. The handlers for
                // add, remove and launch tell them apart only by profile name.
                if (uiEvent.type == UIEventType.CreateAppProfileComplete)
                {
                    Events.Controller.ProfileCheckComplete?.Invoke(this, new ProfileCheckCompleteArgs
                    {
                        Success = uiEvent.success,
                        AppName = uiEvent.appName
                    });

                    // Only a successful create records the profile file path and key on the
                    // matching cover.
                    if (uiEvent.success)
                    {
                        WriteAppProfileFile(uiEvent.appName);
                    }
                }
                else if (uiEvent.type == UIEventType.DeleteAppProfileComplete)
                {
                    Events.Controller.ProfileCheckComplete?.Invoke(this, new ProfileCheckCompleteArgs
                    {
                        Success = uiEvent.success,
                        AppName = uiEvent.appName
                    });
                }
            });
        }

        /// <summary>
        /// Supported games are matched to covers by exact title, and only the first cover with that
        /// title is checked.
        /// </summary>
        private void ProcessSupportedGames()
        {
            var supportedGames = Models.Manager.GameSettingsModel.GetSupportedGames();

            foreach (var gameName in supportedGames)
            {
                // Covers not yet in GameCovers, such as a pending auto-add, are not found here;
                // they are checked from the metadata handler instead.
                var game = GameCovers.FirstOrDefault(gc => gc.Title == gameName);
                if (game != null)
                {
                    CheckGameOptimizability(game);
                }
            }
        }

        /// <summary>
        /// Rereads the selected game's optimization settings and state from GameSettingsModel. It
        /// does nothing unless a game is selected, that game is optimizable and game settings are
        /// loaded; source is used only in the log.
        /// </summary>
        private void RefreshSelectedGameOptimizationSettings(string source)
        {
            // A null result from GetOptimizedSettingsForGame leaves the cover unchanged.
            if (m_selectedGame != null && m_selectedGame.IsOptimizable && Models.Manager.GameSettingsModel.IsInitialized())
            {
                Models.Manager.GameSettingsModel.RefreshOptimizedSettingsForGame(m_selectedGame.Title);
                
                var refreshedOptimizedSettings = Models.Manager.GameSettingsModel.GetOptimizedSettingsForGame(m_selectedGame.Title);
                if (refreshedOptimizedSettings != null)
                {
                    m_selectedGame.ConfigFileExists = refreshedOptimizedSettings.ConfigFileExists;
                    // Cleared before refilling, so settings that have disappeared from disk do not
                    // stay on the cover.
                    m_selectedGame.OptimizedSettings.Clear();
                    
                    // A config file with no settings is handled like a missing file: the
                    // collection stays empty and the state is Optimizable.
                    if (m_selectedGame.ConfigFileExists && refreshedOptimizedSettings.Count > 0)
                    {
                        foreach (var setting in refreshedOptimizedSettings.Values)
                        {
                            m_selectedGame.OptimizedSettings.Add(setting);
                        }
                        
                        // The game counts as optimized only if every setting's current value
                        // equals its optimized value. For example, with three settings and one
                        // differing, the state is Optimizable.
                        bool isCurrentlyOptimized = refreshedOptimizedSettings.Values.All(setting => setting.CurrentValue == setting.OptimizedValue);
                        
                        if (isCurrentlyOptimized)
                        {
                            m_selectedGame.GameOptimizationState = GameCover.OptimizationState.Optimized;
                        }
                        else
                        {
                            m_selectedGame.GameOptimizationState = GameCover.OptimizationState.Optimizable;
                        }
                        
                        Logger.Get.Info($"Refreshed {m_selectedGame.OptimizedSettings.Count} settings for '{m_selectedGame.Title}' from disk");
                    }
                    else
                    {
                        m_selectedGame.GameOptimizationState = GameCover.OptimizationState.Optimizable;
                        Logger.Get.Info("Config file not found for '" + m_selectedGame.Title + "' - cleared settings collection");
                    }
                    
                    RaisePropertyChanged("SelectedGame");
                    Logger.Get.Info("Refreshed optimization settings for '" + m_selectedGame.Title + "' on " + source);
                }
            }
        }

        /// <summary>
        /// Fills a cover's optimization fields once per cover. A null cover or unloaded game
        /// settings return before the completed flag is set, so those covers are checked on a later
        /// call.
        /// </summary>
        private void CheckGameOptimizability(GameCover gameCover)
        {
            if (gameCover == null)
            {
                Logger.Get.Warning("CheckGameOptimizability: gameCover is null");
                return;
            }

            if (!Models.Manager.GameSettingsModel.IsInitialized())
            {
                Logger.Get.Warning("CheckGameOptimizability: GameSettingsModel not initialized for game '" + gameCover.Title + "'");
                return;
            }

            // The flag is set at the end whatever the outcome, including unsupported games and a
            // null settings result, so those are not checked again.
            if (gameCover.OptimizabilityCheckComplete)
            {
                Logger.Get.Info("CheckGameOptimizability: Optimizability check already completed for game '" + gameCover.Title + "', skipping");
                return;
            }

            var supportedGames = Models.Manager.GameSettingsModel.GetSupportedGames();
            // Support is decided by exact title, the same key ProcessSupportedGames uses.
            if (supportedGames.Contains(gameCover.Title))
            {
                var optimizedSettings = Models.Manager.GameSettingsModel.GetOptimizedSettingsForGame(gameCover.Title);
                if (optimizedSettings != null)
                {
                    // Set even when the file is missing, so views can tell a missing config apart
                    // from an unsupported game.
                    gameCover.ConfigFileExists = optimizedSettings.ConfigFileExists;
                    
                    // Always update optimization details if they're available
                    if (!string.IsNullOrEmpty(optimizedSettings.OptimizationDetails))
                    {
                        gameCover.OptimizationDetails = optimizedSettings.OptimizationDetails;
                    }
                    
                    // Without a config file the state is Optimizable and OptimizedSettings is left
                    // as it was.
                    if (gameCover.ConfigFileExists)
                    {

                        // Same rule as in RefreshSelectedGameOptimizationSettings, but with no
                        // count guard: with zero settings the flag stays true and the state
                        // becomes Optimized.
                        bool areAllSettingsOptimized = true;
                        foreach (var setting in optimizedSettings.Values)
                        {
                            if (setting.CurrentValue != setting.OptimizedValue)
                            {
                                areAllSettingsOptimized = false;
                                break;
                            }
                        }
                        
                        if (areAllSettingsOptimized)
                        {
                            gameCover.GameOptimizationState = GameCover.OptimizationState.Optimized;
                        }
                        else
                        {
                            gameCover.GameOptimizationState = GameCover.OptimizationState.Optimizable;
                        }
                        
                        // Cleared and refilled so repeated loads do not duplicate entries.
                        gameCover.OptimizedSettings.Clear();
                        foreach (var setting in optimizedSettings.Values)
                        {
                            gameCover.OptimizedSettings.Add(setting);
                        }
                        
                        Logger.Get.Info($"CheckGameOptimizability: Successfully populated OptimizedSettings for '{gameCover.Title}' with {gameCover.OptimizedSettings.Count} settings");
                    }
                    else
                    {
                        gameCover.GameOptimizationState = GameCover.OptimizationState.Optimizable;
                        
                        // OptimizationDetails already set above
                        Logger.Get.Info("CheckGameOptimizability: Config file not found for '" + gameCover.Title + "'");
                    }
                }
            }
            else
            {
                Logger.Get.Info("CheckGameOptimizability: Game '" + gameCover.Title + "' is NOT in supported games list - no optimization available");
            }
            
            // Marks the cover as checked, so later metadata events and the settings-loaded handler
            // skip it.
            gameCover.OptimizabilityCheckComplete = true;
        }

        /// <summary>
        /// Records the backend's profile file and key on the matching covers after a successful
        /// create, then persists. A cover is first looked up by AppKey, then, for a new profile, by
        /// title with an empty AppKey.
        /// </summary>
        private void WriteAppProfileFile(string appKey)
        {
            // The query is lazy; Count() and the foreach below each evaluate it again over
            // GameCovers.
            var gameCovers = GameCovers.Where(x => x.AppKey == appKey);

            // A new cover has no AppKey yet. The title is taken as the key up to its last '-', so
            // "MyGame-1234" matches a cover titled "MyGame".
            if (gameCovers.Count() == 0)
            {
                // Game appkey may now be known, find associated game by title
                gameCovers = GameCovers.Where(x => x.Title == appKey.Substring(0, appKey.LastIndexOf('-')) && x.AppKey == "");
            }

            // Usually matches one cover, but every cover that matches is updated.
            foreach (GameCover gameCover in gameCovers)
            {
                // The path is requested again for each matching cover, always for the same key.
                string path = CoreBackendWrapper.CoreBackend.GetAppProfileFile(appKey);
                // Nothing is written when the path is empty or already recorded, so a repeated
                // completion for an unchanged profile does not rewrite the preferences.
                if (!String.IsNullOrEmpty(path) && path != gameCover.ProfileFile)
                {
                    gameCover.ProfileFile = path;
                    gameCover.AppKey = appKey;

                    // Associated binary keys and profile files are copied into new dictionaries
                    // only for Steam covers.
                    if (gameCover.IsSteam)
                    {
                        gameCover.AssociatedBinaryKeys = CoreBackendWrapper.CoreBackend.GetAppAssocBinaryKeys(appKey).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                        gameCover.AssociatedBinaryProfileFiles = CoreBackendWrapper.CoreBackend.GetAppAssocBinaryProfileFiles(appKey).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                    }
                    
                    // Persists once for each cover that changed.
                    RecordGames();
                }
            }
        }

        /// <summary>
        /// Sends a new profile to the backend for each cover that has at least one of the given
        /// setting names set to a value starting with UNIVERSAL_SETTING. Only the dictionary's keys
        /// are read here; its values are not used.
        /// </summary>
        public void UpdateUniversalSettings(Dictionary<string, string> universalSettings)
        {
            foreach (GameCover gameCover in GameCovers)
            {
                bool hasUniversalSettings = false;
                foreach (var setting in universalSettings)
                {
                    // A setting the cover lacks, or one with its own value, does not trigger a
                    // resend.
                    if (gameCover.Settings.TryGetValue(setting.Key, out string currentValue) &&
                        currentValue.StartsWith(Strings.UNIVERSAL_SETTING))
                    {
                        hasUniversalSettings = true;
                    }
                }

                // Each affected cover is sent once, however many of its settings matched.
                if (hasUniversalSettings)
                {
                    var profile = gameCover.ConvertToAppProfile();
                    CoreBackendWrapper.CoreBackend.CreateAppProfile(profile, doCreate: true);
                }
            }
        }
    }
}
