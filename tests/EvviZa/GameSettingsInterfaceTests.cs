/*
 * Every test here runs in the "EvviZa" collection, so all of them share one fixture folder and the
 * singleton manager. A typical test writes a user file, captures the current values through
 * RefreshOptimizedSettingsFromFile, then calls OptimizeGame and RestoreGame and checks the file
 * text, the number of backups and the values read back. OptimizeGame leaves one backup and
 * RestoreGame removes it, so each test ends with no backups. The backup assertions in the other
 * tests depend on that.
 */
using EvviZa;
using Xunit;

namespace Tests.EvviZa
{
    [Collection("EvviZa")]
    public class GameSettingsInterfaceTests
    {
        private readonly GameSettingsFixture m_fixture;
        /// <summary>
        /// Reads the process-wide instance on each use, so every test talks to the instance that
        /// the fixture initialized.
        /// </summary>
        private static GameSettingsInterface Manager => GameSettingsInterface.Manager;

        public GameSettingsInterfaceTests(GameSettingsFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public void EachShippedGameHasAHandlerWithItsMetadata()
        {
            string[] games = { "Cyberpunk 2077", "Split Fiction", "Counter-Strike 2", "Overwatch® 2", "Street Fighter™ 6", "Dota 2" };

            // Assert.Equal compares the arrays in order, so the supported games must come back in
            // the order of the shipped list.
            Assert.Equal(games, Manager.GetSupportedGames());
            foreach (var game in games)
            {
                var settings = Manager.GetOptimizedSettings(game);
                Assert.NotNull(settings);
                Assert.NotEmpty(settings);
                Assert.All(settings.Values, s => Assert.False(string.IsNullOrEmpty(s.UiName)));
            }
        }

        /// <summary>
        /// Each row holds a game, a user file in that game's own format (nested JSON groups, flat
        /// JSON, quoted key-value text, or INI sections in two styles) and a line that must survive
        /// optimize and restore. That line sits outside the profile's settings, so the checks show
        /// that the rest of the file is kept.
        /// </summary>
        public static TheoryData<string, string, string> UserFiles => new()
        {
            {
                "Cyberpunk 2077",
                """
                {"version":3,"data":[
                  {"group_name":"/graphics/basic","options":[
                    {"name":"VSync","type":"Bool","value":true},{"name":"MaximumFPS_OnOff","type":"Bool","value":false},
                    {"name":"MaximumFPS_Value","type":"Int","value":144},{"name":"Brightness","type":"Int","value":70}]},
                  {"group_name":"/graphics/advanced","options":[
                    {"name":"CrowdDensity","type":"Name","value":"High","index":2},{"name":"ShadowMeshQuality","type":"Name","value":"High","index":2},
                    {"name":"VolumetricFogResolution","type":"Name","value":"High","index":2},{"name":"ScreenSpaceReflectionsQuality","type":"Name","value":"Ultra","index":3}]}]}
                """,
                "Brightness"
            },
            {
                "Split Fiction",
                """{"ShadowQuality":3,"EffectsQuality":3,"PostProcessQuality":2,"VSync":true,"Language":"en"}""",
                "\"Language\": \"en\""
            },
            {
                "Counter-Strike 2",
                "\"video.cfg\"\n{\n\t\"Version\"\t\t\"16\"\n\t\"setting.msaa_samples\"\t\t\"4\"\n\t\"setting.r_csgo_fsr_upsample\"\t\t\"0\"\n" +
                "\t\"setting.shaderquality\"\t\t\"1\"\n\t\"setting.r_texturefilteringquality\"\t\t\"5\"\n\t\"setting.r_low_latency\"\t\t\"0\"\n}\n",
                "\"Version\"\t\t\"16\""
            },
            {
                "Overwatch® 2",
                "[Render.13]\nGFXPresetLevel = \"3\"\nShadowQuality = \"3\"\nLocalReflections = \"1\"\nAmbientOcclusion = \"2\"\n" +
                "FrameRateCap = \"144\"\nFullScreenWindow = \"0\"\n\n[Sound.3]\nMasterVolume = \"80\"\n",
                "MasterVolume = \"80\""
            },
            {
                "Street Fighter™ 6",
                "[Render/Adapter]\nAdapterIndex=0\n[Render/Display]\nResolution=2560x1600\n" +
                "[Render/Quality]\nShadowQuality=High\nModelQuality=High\nEffectQuality=High\nAntiAliasing=TAA\nSharpness=50\n",
                "Sharpness=50"
            },
        };

        [Theory]
        [MemberData(nameof(UserFiles))]
        public void OptimizeThenRestore_AppliesTheProfileAndBringsTheUserValuesBack(string game, string userFile, string otherSetting)
        {
            var path = m_fixture.WriteUserFile(game, userFile);
            // Captures each optimized setting's value as the user file has it, keyed by setting
            // name, for comparison after the restore.
            var original = Manager.RefreshOptimizedSettingsFromFile(game).ToDictionary(s => s.Key, s => s.Value.CurrentValue);

            Assert.True(Manager.OptimizeGame(game));

            // Optimizing saves exactly one copy of the user file before it is changed.
            Assert.Single(GameSettingsFixture.Backups(path));
            Assert.Contains(otherSetting, File.ReadAllText(path));
            foreach (var setting in Manager.RefreshOptimizedSettingsFromFile(game).Values)
            {
                Assert.Equal(setting.OptimizedValue, setting.CurrentValue);
                // The sample files are chosen so that no profile value already matches the user's
                // value; otherwise this check would fail.
                Assert.NotEqual(original[setting.SettingName], setting.CurrentValue);
            }

            Assert.True(Manager.RestoreGame(game));

            // Restoring uses the backup up and deletes it.
            Assert.Empty(GameSettingsFixture.Backups(path));
            Assert.Contains(otherSetting, File.ReadAllText(path));
            // Dictionary equality compares keys and values, so every setting must return to the
            // user's value.
            Assert.Equal(original, Manager.RefreshOptimizedSettingsFromFile(game).ToDictionary(s => s.Key, s => s.Value.CurrentValue));
        }

        [Fact]
        public void OptimizeTwiceThenRestore_BringsBackTheOriginalValuesAndKeepsLaterEdits()
        {
            const string game = "Cyberpunk 2077";
            // TheoryData enumerates each row as an object array, so this takes the user file text
            // from the row whose game matches.
            var path = m_fixture.WriteUserFile(game, (string)UserFiles.First(row => (string)row[0] == game)[1]);
            var original = Manager.RefreshOptimizedSettingsFromFile(game).ToDictionary(s => s.Key, s => s.Value.CurrentValue);

            Assert.True(Manager.OptimizeGame(game));
            // The match relies on the spacing of the rewritten file. The rewritten file has a
            // space after each colon, so only the Brightness value changes from 70 to 55.
            File.WriteAllText(path, File.ReadAllText(path).Replace("\"value\": 70", "\"value\": 55"));
            // A second optimize must not replace the first backup, or the restore would bring back
            // the optimized values.
            Assert.True(Manager.OptimizeGame(game));
            Assert.True(Manager.RestoreGame(game));

            Assert.Equal(original, Manager.RefreshOptimizedSettingsFromFile(game).ToDictionary(s => s.Key, s => s.Value.CurrentValue));
            // The restore still keeps an edit made between the two optimizes, so it does not
            // simply copy the backup over the file.
            Assert.Contains("\"value\": 55", File.ReadAllText(path));
            Assert.Empty(GameSettingsFixture.Backups(path));
        }

        [Theory]
        [MemberData(nameof(UserFiles))]
        public void Optimize_WithoutAUserFileLeavesAnEarlierBackupUnused(string game, string userFile, string otherSetting)
        {
            var path = m_fixture.WriteUserFile(game, userFile);
            Assert.True(Manager.OptimizeGame(game));
            // The user file is gone, but the backup from the first optimize remains.
            File.Delete(path);

            Assert.False(Manager.OptimizeGame(game));

            // The failed optimize does not recreate the file from the earlier backup.
            Assert.False(File.Exists(path));
            Assert.Single(GameSettingsFixture.Backups(path));
            // Removes the leftover backup so that later tests in the shared folder start with
            // none.
            foreach (var backup in GameSettingsFixture.Backups(path)) File.Delete(backup);
        }

        [Fact]
        public void Optimize_KeepsTheValveRootKeyAndTheFirstSetting()
        {
            var path = m_fixture.WriteUserFile("Dota 2",
                "\"config\"\n{\n\t\"VendorID\"\t\t\"4318\"\n\t\"setting.r_dota_fxaa\"\t\t\"0\"\n\t\"setting.fps_max\"\t\t\"240\"\n}\n");

            Assert.True(Manager.OptimizeGame("Dota 2"));

            var lines = File.ReadAllLines(path);
            // The file's root key and any lines the profile does not touch come through the
            // rewrite unchanged, while fps_max takes the profile's value of 60.
            Assert.Equal("\"config\"", lines[0]);
            Assert.Contains("\t\"VendorID\"\t\t\"4318\"", lines);
            Assert.Contains("\t\"setting.fps_max\"\t\t\"60\"", lines);
            // Restores so that this test leaves no backup for later tests.
            Assert.True(Manager.RestoreGame("Dota 2"));
        }

        [Fact]
        public void Refresh_ReadsTheUserFileAsItIsNow()
        {
            const string game = "Split Fiction";
            File.Delete(m_fixture.UserFile(game));
            // With no user file, the refresh still returns settings but reports the file as
            // missing.
            Assert.False(Manager.RefreshOptimizedSettingsFromFile(game).ConfigFileExists);

            var path = m_fixture.WriteUserFile(game, """{"ShadowQuality":3}""");
            var settings = Manager.RefreshOptimizedSettingsFromFile(game);
            Assert.True(settings.ConfigFileExists);
            // The stored number is shown through the setting's display names: 3 reads as "Ultra"
            // and, below, 0 reads as "Low".
            Assert.Equal("Ultra", settings["ShadowQuality"].CurrentValueDisplay);
            // A setting that is absent from the file reads as "Game Default".
            Assert.Equal("Game Default", settings["VSync"].CurrentValue);

            File.WriteAllText(path, """{"ShadowQuality":0}""");
            Assert.Equal("Low", Manager.RefreshOptimizedSettingsFromFile(game)["ShadowQuality"].CurrentValueDisplay);
        }

        [Fact]
        public void OptimizeAndRestore_FailWithoutAUserFileOrForAnUnknownGame()
        {
            const string game = "Overwatch® 2";
            // Writing and then deleting leaves the game's folder in place, so only the file itself
            // is missing.
            var path = m_fixture.WriteUserFile(game, "");
            File.Delete(path);

            Assert.False(Manager.OptimizeGame(game));
            Assert.False(Manager.RestoreGame(game));
            Assert.False(File.Exists(path));
            Assert.Empty(GameSettingsFixture.Backups(path));

            // An unknown game fails both calls and gets an empty settings map, but the refresh
            // returns null rather than an empty result.
            Assert.False(Manager.OptimizeGame("Half-Life 3"));
            Assert.False(Manager.RestoreGame("Half-Life 3"));
            Assert.Empty(Manager.GetOptimizedSettings("Half-Life 3"));
            Assert.Null(Manager.RefreshOptimizedSettingsFromFile("Half-Life 3"));
        }
    }
}
