/*
 * Builds one shared setup for the EvviZa tests. It reads the shipped SupportedGames.json, points
 * each game's ConfigFilePath into Folder, writes the edited list to Folder and hands that copy to
 * GamesConfig before GameSettingsInterface initializes. Tests then write user files with
 * WriteUserFile and count backups with Backups, and Dispose deletes the whole folder.
 */
using EvviZa;
using Newtonsoft.Json;
using Xunit;

namespace Tests.EvviZa
{
    /// <summary>
    /// The library's managers are process-wide singletons, so every EvviZa test shares one list of
    /// supported games: the shipped list and profiles, with each game's user file in a temporary
    /// folder.
    /// </summary>
    public sealed class GameSettingsFixture : IDisposable
    {
        public string Folder { get; } = Directory.CreateTempSubdirectory("evviza").FullName;

        public GameSettingsFixture()
        {
            // The top-level object's "data" array holds the games; if that key is missing, the
            // indexer throws and the fixture fails to build.
            var shipped = JsonConvert.DeserializeObject<Dictionary<string, List<Game>>>(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Config", "SupportedGames.json")));
            foreach (var game in shipped["data"])
            {
                // The user file is named after the profile's file name, as in Folder/<game
                // name>/<profile file name>.
                game.ConfigFilePath = Path.Combine(Folder, game.Name, Path.GetFileName(game.OptimizedProfile));
            }
            var config = Path.Combine(Folder, "SupportedGames.json");
            File.WriteAllText(config, JsonConvert.SerializeObject(shipped));
            // Initialize comes after SetConfigPath, so the handlers are built from the redirected
            // paths and not the shipped ones.
            GamesConfig.Manager.SetConfigPath(config);
            Assert.True(GameSettingsInterface.Manager.Initialize());
        }

        public string UserFile(string game) => GamesConfig.Manager.GetGameConfig(game).ConfigFilePath;

        public string WriteUserFile(string game, string text)
        {
            var path = UserFile(game);
            // The constructor does not create each game's subfolder, so it is made here on the
            // first write.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Backups lie beside the user file: for "video.cfg" the pattern "video.cfg.backup.*"
        /// matches any file named "video.cfg.backup." plus any suffix.
        /// </summary>
        public static string[] Backups(string path) =>
            Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path) + ".backup.*");

        public void Dispose() => Directory.Delete(Folder, true);
    }

    [CollectionDefinition("EvviZa")]
    public class EvviZaCollection : ICollectionFixture<GameSettingsFixture> { }
}
