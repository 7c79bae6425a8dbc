/*
 * Holds one INI section: its bracketed name and its settings, with each key and value kept as a
 * string.
 */
using System.Collections.Generic;

namespace EvviZa.SupportedGames.StreetFighter6
{
    public class StreetFighter6Section
    {
        public string SectionName { get; set; } = string.Empty;

        public Dictionary<string, string> Settings { get; set; } = [];
    }
}
