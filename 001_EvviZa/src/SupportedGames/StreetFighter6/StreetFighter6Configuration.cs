/*
 * Maps each INI section name to its parsed section of key-value settings.
 */
using System.Collections.Generic;

namespace EvviZa.SupportedGames.StreetFighter6
{
    public class StreetFighter6Configuration
    {
        public Dictionary<string, StreetFighter6Section> Sections { get; set; } = [];
    }
}
