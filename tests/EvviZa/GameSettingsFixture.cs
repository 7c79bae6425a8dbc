using EvviZa;
using Newtonsoft.Json;
using Xunit;

namespace Tests.EvviZa
{
    /// <summary>
    /// The library's managers are process-wide singletons, so every EvviZa test shares one list of
    /// supported games, with each game's user file in a temporary folder.
    /// </summary>
    public sealed class GameSettingsFixture : IDisposable
    {
        public static readonly string[] Games =
        {
            "Cyberpunk 2077", "Split Fiction", "Counter-Strike 2", "Overwatch® 2", "Street Fighter™ 6", "Dota 2",
        };

        public string Folder { get; } = Directory.CreateTempSubdirectory("evviza").FullName;

        public GameSettingsFixture()
        {
            var data = Games.Select(name => new Game { Name = name, OptimizedProfile = "", ConfigFilePath = UserFile(name) });
            var config = Path.Combine(Folder, "SupportedGames.json");
            File.WriteAllText(config, JsonConvert.SerializeObject(new { data }));
            GamesConfig.Manager.SetConfigPath(config);
        }

        public string UserFile(string game) => Path.Combine(Folder, game.Replace(' ', '_'), "settings.cfg");

        public void Dispose() => Directory.Delete(Folder, true);
    }

    [CollectionDefinition("EvviZa")]
    public class EvviZaCollection : ICollectionFixture<GameSettingsFixture> { }
}
