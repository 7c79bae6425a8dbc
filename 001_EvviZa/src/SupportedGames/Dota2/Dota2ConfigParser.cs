/*
 * Gives ValveConfigParser the Dota 2 name and a metadata path beside the running assembly; all
 * parsing is inherited.
 */
using System.Reflection;
using EvviZa.SupportedGames.Common;

namespace EvviZa.SupportedGames.Dota2
{
    public class Dota2ConfigParser : ValveConfigParser
    {
        /// <summary>
        /// If the assembly directory is unknown, the ?? "" makes this a relative path.
        /// </summary>
        private static readonly string s_metadataPath = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "",
            "OptimizedProfiles", "Dota 2", "SettingsMetadata.json"
        );

        public Dota2ConfigParser(Game? game) : base(game, "Dota 2", s_metadataPath)
        {
            // All Valve Configuration parsing is handled by the base class
        }
    }
}
