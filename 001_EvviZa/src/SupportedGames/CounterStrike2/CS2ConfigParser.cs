using System.Reflection;
using EvviZa.SupportedGames.Common;

namespace EvviZa.SupportedGames.CounterStrike2
{
    /// <summary>
    /// Parser for Counter-Strike 2 .cfg configuration files
    /// </summary>
    public class CS2ConfigParser : ValveConfigParser
    {
        // Metadata and optimized settings specific to CS2
        private static readonly string s_metadataPath = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "",
            "OptimizedProfiles",
            "Counter-Strike 2",
            "SettingsMetadata.json"
        );
        
        /// <summary>
        /// The game name is passed to the Valve parser base, which uses it to look up the game's
        /// configuration.
        /// </summary>
        public CS2ConfigParser(Game game)
            : base(game, "Counter-Strike 2", s_metadataPath)
        {
        }
    }
    
    /// <summary>
    /// Represents CS2 configuration file structure
    /// </summary>
    public class CS2Configuration : ValveConfiguration
    {
        // No additional properties needed beyond base class
    }
}
