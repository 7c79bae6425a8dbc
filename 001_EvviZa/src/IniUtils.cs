using System.Collections.Generic;

namespace EvviZa
{
    /// <summary>
    /// Represents a parsed INI configuration file with sections and key-value pairs.
    /// </summary>
    public class IniConfiguration
    {
        /// <summary>
        /// Section names key the dictionary and match SectionName on each IniSection.
        /// </summary>
        public Dictionary<string, IniSection> Sections { get; set; } = new Dictionary<string, IniSection>();
    }

    /// <summary>
    /// Represents a section within an INI configuration file.
    /// </summary>
    public class IniSection
    {
        public string SectionName { get; set; } = string.Empty;
        /// <summary>
        /// Maps setting key to its raw string value; the last duplicate key in a section wins if
        /// written by indexer.
        /// </summary>
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
    }
}
