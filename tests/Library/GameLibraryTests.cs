/*
 * Covers three rule sets. The first is the library's filter and sort flags. The second is a round
 * trip of covers through UserPreferenceModel, whose reader and writer are passed in as delegates
 * so that a temporary file can be used. The third is the PropertyChanged notifications that a
 * cover raises when its optimization state, its config-file flag or its details change.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using SnapdragonControl;
using SnapdragonControl.Events;
using Xunit;
using static SnapdragonControl.UserPreferenceModel;

namespace Tests.Library
{
    /// <summary>
    /// The rules of the game library that run without Windows: the library's filter and sort
    /// choices, the covers as GameModel saves them to and reads them back from the preference
    /// file, and what a cover's optimization state shows. GameModel itself and the add-game list
    /// (PackageModel) need the native core service and WinUI, so they run on Windows only.
    /// </summary>
    public class GameLibraryTests
    {
        /// <summary>
        /// Sets TimeLastModified after construction; the saved-covers test below relies on these
        /// dates for its newest-first order.
        /// </summary>
        private static GameCover Cover(string title, string location, GameCover.CreationMethod creation, DateTime lastModified, bool isPackaged = false) =>
            new GameCover(title, location, isPackaged, creation, false) { TimeLastModified = lastModified };

        [Fact]
        public void LibraryFilters_FilterAndSortChangeIndependently()
        {
            var filters = new GameModelFilters();
            // A new filter starts with both kinds selected and sorts by last played.
            Assert.True(filters.SelectGames && filters.SelectSoftware && filters.SortByLastPlayed);

            // Sorts and filters are independent groups: choosing a sort clears only the other
            // sorts, and choosing FilterGames deselects software while leaving the sort alone.
            filters.UpdateFilters(GameLibraryFilterChanges.SortByAlphabetical);
            filters.UpdateFilters(GameLibraryFilterChanges.FilterGames);
            Assert.True(filters.SelectGames && !filters.SelectSoftware);
            Assert.True(filters.SortAlphabetical && !filters.SortByLastPlayed && !filters.SortByCreationDate);

            // FilterSoftware replaces the selection with software rather than adding to it.
            filters.UpdateFilters(GameLibraryFilterChanges.FilterSoftware);
            filters.UpdateFilters(GameLibraryFilterChanges.SortByCreationDate);
            Assert.True(!filters.SelectGames && filters.SelectSoftware);
            Assert.True(filters.SortByCreationDate && !filters.SortAlphabetical && !filters.SortByLastPlayed);
        }

        [Fact]
        public void SavedCovers_ComeBackFromThePreferenceFile_AddCoverFirstThenNewestFirst()
        {
            // The add cover is saved among the other covers and must still sort to the front after
            // it is read back.
            var addCover = new GameCover(Strings.ADD_NEW_GAME, "", false, GameCover.CreationMethod.None, false);
            var dota = Cover("Dota 2", GameCover.SteamLaunchPrefix + "570", GameCover.CreationMethod.AutoCreateSteam, new DateTime(2024, 1, 1));
            dota.AppKey = "Dota 2-1a2b";
            dota.ProfileFile = @"C:\Profiles\Dota 2-1a2b.json";
            dota.Settings["Frame Rate Cap"] = "60 fps";
            dota.SetFavorite();
            dota.GameOptimizationState = GameCover.OptimizationState.Optimized;
            dota.ConfigFileExists = false;
            var storeGame = Cover("Store Game", @"C:\Program Files\WindowsApps\StoreGame", GameCover.CreationMethod.AddNew_SearchGame, new DateTime(2024, 2, 1), isPackaged: true);
            var editor = Cover("Editor", @"C:\Tools\editor.exe", GameCover.CreationMethod.AddNew_ChooseExe, new DateTime(2024, 3, 1));

            var file = Path.GetTempFileName();
            try
            {
                // The writing model is given a reader that returns no lines, so it starts with no
                // saved preferences; RecordSetting writes through File.CreateText on the temporary
                // file.
                new UserPreferenceModel(_ => Array.Empty<string>()).RecordSetting(
                    UserPreference.Games, JsonConvert.SerializeObject(new List<GameCover> { dota, addCover, storeGame, editor }), _ => File.CreateText(file));
                // A second model reads the same file, so RetrieveSetting sees only what was
                // persisted, not any state held in memory.
                var games = new UserPreferenceModel(_ => File.ReadLines(file)).RetrieveSetting(UserPreference.Games);
                var covers = JsonConvert.DeserializeObject<List<GameCover>>(games);
                // The add cover comes first, then the rest by TimeLastModified, newest first:
                // Editor (March), Store Game (February), then Dota 2 (January).
                covers.Sort();

                Assert.Equal(new[] { Strings.ADD_NEW_GAME, "Editor", "Store Game", "Dota 2" }, covers.Select(c => c.Title));
                Assert.True(covers[0].IsAddButton());
                Assert.True(covers[2].IsPackaged);
                Assert.Equal(GameCover.CreationMethod.AddNew_ChooseExe, covers[1].Creation);

                var readDota = covers[3];
                // GetAppId returns the part after SteamLaunchPrefix, so the location prefix plus
                // "570" reads back as "570".
                Assert.True(readDota.IsSteam);
                Assert.Equal("570", readDota.GetAppId());
                Assert.Equal(Visibility.Visible, readDota.IsFavoriteVisible);
                Assert.Equal("Dota 2-1a2b", readDota.AppKey);
                Assert.Equal(dota.ProfileFile, readDota.ProfileFile);
                Assert.Equal("60 fps", readDota.Settings["Frame Rate Cap"]);
                // TimeProfileCreated is saved along with the profile file, the app key and the
                // settings map.
                Assert.Equal(dota.TimeProfileCreated, readDota.TimeProfileCreated);

                // What is found out at run time is not saved: the cover is checked again.
                Assert.False(readDota.IsOptimizable);
                // ConfigFileExists was set to false before saving, but the cover reads back as
                // true, so the flag is not restored from the file.
                Assert.True(readDota.ConfigFileExists);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void OptimizationState_DecidesAndNotifiesWhatTheInGameSettingsShow()
        {
            // A new cover is not optimizable, so both the settings list and the missing-config
            // message start collapsed.
            var cover = Cover("Cyberpunk 2077", @"C:\Games\Cyberpunk2077.exe", GameCover.CreationMethod.AddNew_ChooseExe, DateTime.Now);
            var changed = new List<string>();
            // Records every property name raised, so that the test can check the derived
            // properties are announced, not only the property that was set.
            cover.PropertyChanged += (o, e) => changed.Add(e.PropertyName);
            Assert.Equal(Visibility.Collapsed, cover.ShowSettingsList);
            Assert.Equal(Visibility.Collapsed, cover.ShowConfigMissingMessage);

            cover.GameOptimizationState = GameCover.OptimizationState.Optimizable;
            Assert.Equal(Visibility.Visible, cover.ShowSettingsList);
            Assert.Equal(Strings.OPTIMIZE, cover.OptimizeButtonText);
            Assert.Contains(nameof(GameCover.ShowSettingsList), changed);
            Assert.Contains(nameof(GameCover.OptimizeButtonText), changed);

            changed.Clear();
            // A missing config file overrides the Optimizable state: the list hides and the
            // message shows.
            cover.ConfigFileExists = false;
            Assert.Equal(Visibility.Collapsed, cover.ShowSettingsList);
            Assert.Equal(Visibility.Visible, cover.ShowConfigMissingMessage);
            Assert.Contains(nameof(GameCover.ShowConfigMissingMessage), changed);

            // Non-empty details make OptimizationDetailsVisibility visible and raise its change.
            cover.OptimizationDetails = "Lowers the shadows.";
            Assert.Equal(Visibility.Visible, cover.OptimizationDetailsVisibility);
            Assert.Contains(nameof(GameCover.OptimizationDetailsVisibility), changed);

            cover.ConfigFileExists = true;
            // The file flag is set back first; the Optimized state then switches the button to
            // REVERT and the description to the optimized text.
            cover.GameOptimizationState = GameCover.OptimizationState.Optimized;
            Assert.Equal(Strings.REVERT, cover.OptimizeButtonText);
            Assert.Equal(Strings.GAME_SETTINGS_OPTIMIZED, cover.OptimizeDescriptionText);
        }
    }
}
