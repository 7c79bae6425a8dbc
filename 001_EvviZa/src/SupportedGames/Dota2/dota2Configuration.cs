using Newtonsoft.Json;
using EvviZa.SupportedGames.Common;

namespace EvviZa.SupportedGames.Dota2
{
    // For Dota 2, all configuration handling is provided by the base ValveConfiguration
    public class Dota2Configuration : ValveConfiguration
    {
        /// <summary>
        /// Exists so the type can be named per game; it adds nothing to ValveConfiguration.
        /// </summary>
        public Dota2Configuration() : base()
        {
            // No game-specific properties needed for Dota 2
        }
    }
}
