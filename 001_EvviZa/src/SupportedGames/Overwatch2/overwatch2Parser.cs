using System.Reflection;
using System.Text;
using EvviZa.SupportedGames.Common;

namespace EvviZa.SupportedGames.Overwatch2
{
    /// <summary>
    /// Parser for an INI-style file split into [sections]; values are matched by key name alone, so
    /// the same key in two sections counts as one setting.
    /// </summary>
    public class Overwatch2Parser : BaseGameProfileParser
    {
        private static readonly string s_metadataPath = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "",
            "OptimizedProfiles", "Overwatch 2", "SettingsMetadata.json"
        );

        /// <summary>
        /// Filled only by DetermineOptimizableSections during construction with a game; until then
        /// it is empty.
        /// </summary>
        private HashSet<string> m_optimizableSections = [];
        private GameOptimizedSettings m_optimizedSettings = new();

        public Overwatch2Parser(Game? game)
        {
            // Load optimized settings structure from the metadata file
            if (File.Exists(s_metadataPath))
                m_optimizedSettings = SettingsMetadataParser.ParseSettingsMetadata(s_metadataPath);

            // Populate optimized settings with actual values if game is provided
            if (game != null)
                PopulateOptimizedSettingsFromGame(game);
        }

        // Required abstract method implementations
        protected override string[] GetOptimizableGroups()
        {
            // Sections where a value differs or is missing, not every section the profile
            // mentions.
            return [.. m_optimizableSections];
        }

        public override bool OptimizeGameConfig(Game game)
        {
            bool backupCreated = false;
            try
            {
                string userConfigPath = ResolveConfigPath(game.ConfigFilePath);
                string optimizedConfigPath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);

                if (!File.Exists(userConfigPath))
                    throw new FileNotFoundException($"User config file not found: {userConfigPath}");

                if (!File.Exists(optimizedConfigPath))
                    throw new FileNotFoundException($"Optimized profile not found: {optimizedConfigPath}");

                // Backup comes first; if it fails, the user's file is not rewritten.
                if (!CreateBackup(userConfigPath)) return false;
                backupCreated = true;

                // Load both configurations
                var userConfig = LoadIniConfiguration(userConfigPath);
                var optimizedConfig = LoadIniConfiguration(optimizedConfigPath);

                var mergedConfig = MergeConfigurations(userConfig, optimizedConfig);
                if (!SaveIniConfiguration(mergedConfig, userConfigPath))
                    throw new IOException($"Could not write {userConfigPath}");
                return true;
            }
            catch (Exception)
            {
                // Rollback after any failure past the backup, using the stored (unresolved) path.
                if (backupCreated)
                    RestoreBackup(game.ConfigFilePath, false);
                return false;
            }
        }

        /// <summary>
        /// Lines before the first section header are ignored, as are blank lines and lines starting
        /// with ';' or '#'. A repeated key keeps its last value, and a repeated section header
        /// merges into the existing section.
        /// </summary>
        private OverwatchConfiguration LoadIniConfiguration(string filePath)
        {
            var config = new OverwatchConfiguration();
            string currentSection = "";

            var lines = File.ReadAllLines(filePath);
            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();
                if (String.IsNullOrWhiteSpace(trimmedLine) || trimmedLine.StartsWith(";") || trimmedLine.StartsWith("#"))
                    continue;

                if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                {
                    // A line that is only "[]" yields an empty section name, and the settings that
                    // follow it are dropped by the check below.
                    currentSection = trimmedLine[1..^1];
                    if (!config.Sections.ContainsKey(currentSection))
                    {
                        config.Sections[currentSection] = new OverwatchSection
                        {
                            SectionName = currentSection,
                            Settings = []
                        };
                    }
                }
                else
                {
                    int equalsIndex = trimmedLine.IndexOf('=');
                    // A line with no '=' or one starting with '=' is skipped.
                    if (equalsIndex > 0 && !String.IsNullOrEmpty(currentSection))
                    {
                        string key = trimmedLine.Substring(0, equalsIndex).Trim();
                        string value = trimmedLine.Substring(equalsIndex + 1).Trim();

                        // Remove quotes if present
                        if (value.StartsWith("\"") && value.EndsWith("\"") && value.Length >= 2)
                            value = value[1..^1];

                        if (config.Sections.ContainsKey(currentSection))
                        {
                            config.Sections[currentSection].Settings[key] = value;
                        }
                    }
                }
            }

            return config;
        }

        /// <summary>
        /// Every value is written back quoted and comments are not kept, so a round trip normalises
        /// the file layout even when no value changes.
        /// </summary>
        private bool SaveIniConfiguration(OverwatchConfiguration config, string filePath)
        {
            try
            {
                var sb = new StringBuilder();

                foreach (var section in config.Sections.Values)
                {
                    sb.AppendLine($"[{section.SectionName}]");
                    foreach (var setting in section.Settings)
                    {
                        // Example: key Foo with value 1 becomes Foo = "1", which
                        // LoadIniConfiguration reads back as 1.
                        sb.AppendLine($"{setting.Key} = \"{setting.Value}\"");
                    }
                    sb.AppendLine();
                }

                File.WriteAllText(filePath, sb.ToString());
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Like the JSON merge, this backs both optimize and selective restore. Sections whose
        /// settings all end up dropped are removed, and sections present only in the source are
        /// added with their metadata keys alone.
        /// </summary>
        private OverwatchConfiguration MergeConfigurations(OverwatchConfiguration userConfig, OverwatchConfiguration optimizedConfig)
        {
            var mergedConfig = DeepCopy(userConfig);

            // Process each section that might need optimization
            foreach (var userSection in mergedConfig.Sections.Values.ToList())
            {
                // The sections in the deep copy are modified in place; ToList shields the loop
                // from changes to the dictionary.
                UpdateSectionSettings(userSection, optimizedConfig);
            }

            // Remove empty sections
            foreach (var sectionName in mergedConfig.Sections.Keys.ToList())
            {
                if (mergedConfig.Sections[sectionName].Settings.Count == 0)
                {
                    mergedConfig.Sections.Remove(sectionName);
                }
            }

            // Add any missing sections from optimized config that have optimized settings
            foreach (var optimizedSection in optimizedConfig.Sections.Values)
            {
                // A new section is created only when it carries at least one metadata key, so
                // profile sections made up of other keys never appear in the user file.
                if (!mergedConfig.Sections.ContainsKey(optimizedSection.SectionName) &&
                    optimizedSection.Settings.Keys.Any(key => m_optimizedSettings.ContainsKey(key)))
                {
                    var newSection = new OverwatchSection
                    {
                        SectionName = optimizedSection.SectionName,
                        Settings = []
                    };

                    foreach (var setting in optimizedSection.Settings)
                    {
                        if (m_optimizedSettings.ContainsKey(setting.Key))
                        {
                            newSection.Settings[setting.Key] = setting.Value;
                        }
                    }

                    mergedConfig.Sections[optimizedSection.SectionName] = newSection;
                }
            }

            return mergedConfig;
        }

        /// <summary>
        /// Rebuilds the set from scratch, so it reflects only the pair of files passed in.
        /// </summary>
        private void DetermineOptimizableSections(OverwatchConfiguration userConfig, OverwatchConfiguration optimizedConfig)
        {
            m_optimizableSections.Clear();

            // Check which sections in the optimized config contain settings we want to optimize
            foreach (var optimizedSection in optimizedConfig.Sections.Values)
            {
                // If the user config has this section, check if any optimized settings exist in it
                if (userConfig.Sections.ContainsKey(optimizedSection.SectionName))
                {
                    if (HasSectionDifferences(userConfig.Sections[optimizedSection.SectionName], optimizedSection))
                    {
                        m_optimizableSections.Add(optimizedSection.SectionName);
                    }
                }
                // If the section doesn't exist in user config but has settings we want, it can be created
                else if (optimizedSection.Settings.Keys.Any(key => m_optimizedSettings.ContainsKey(key)))
                {
                    m_optimizableSections.Add(optimizedSection.SectionName);
                }
            }
        }

        private bool HasSectionDifferences(OverwatchSection userSection, OverwatchSection optimizedSection)
        {
            // Check if any of the optimized settings differ from user settings
            foreach (var optimizedSetting in optimizedSection.Settings)
            {
                if (m_optimizedSettings.ContainsKey(optimizedSetting.Key))
                {
                    if (!userSection.Settings.ContainsKey(optimizedSetting.Key) ||
                        userSection.Settings[optimizedSetting.Key] != optimizedSetting.Value)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rewrites the section so non-metadata keys keep their original order. Metadata keys the
        /// source lacks are dropped, and metadata keys new to the user file go at the end.
        /// </summary>
        private void UpdateSectionSettings(OverwatchSection userSection, OverwatchConfiguration optimizedConfig)
        {
            OverwatchSection? optimizedSection = null;
            if (optimizedConfig.Sections.ContainsKey(userSection.SectionName))
            {
                optimizedSection = optimizedConfig.Sections[userSection.SectionName];
            }

            // Create a new settings dictionary to preserve the original order and positions
            Dictionary<string, string> mergedSettings = [];

            // Process user settings in their original order, preserving non-optimized settings
            List<KeyValuePair<string, string>> userSettings = [.. userSection.Settings];
            foreach (var userSetting in userSettings)
            {
                string settingName = userSetting.Key;
                string userValue = userSetting.Value;

                // If this setting is in our optimization list, replace with optimized value
                if (m_optimizedSettings.ContainsKey(settingName))
                {
                    if (optimizedSection != null && optimizedSection.Settings.ContainsKey(settingName))
                    {
                        mergedSettings[settingName] = optimizedSection.Settings[settingName];
                    }
                    // If setting doesn't exist in optimized config, we leave it out (will be removed)
                }
                else
                {
                    // Preserve non-optimized settings as-is in their original position
                    mergedSettings[settingName] = userValue;
                }
            }

            // Add any missing optimized settings at the end (settings that weren't in user's config)
            if (optimizedSection != null)
            {
                foreach (var optimizedSetting in optimizedSection.Settings)
                {
                    if (m_optimizedSettings.ContainsKey(optimizedSetting.Key) &&
                        !userSection.Settings.ContainsKey(optimizedSetting.Key))
                    {
                        mergedSettings[optimizedSetting.Key] = optimizedSetting.Value;
                    }
                }
            }

            // Replace the user section's settings with the merged result
            userSection.Settings.Clear();
            foreach (var setting in mergedSettings)
            {
                userSection.Settings[setting.Key] = setting.Value;
            }
        }

        private bool IsOptimizableSection(string sectionName)
        {
            return m_optimizableSections.Contains(sectionName);
        }

        public override GameProfileFormat GetSupportedFormat()
        {
            return GameProfileFormat.Ini;
        }

        public override bool ValidateConfiguration(string configPath)
        {
            try
            {
                string resolvedPath = ResolveConfigPath(configPath);
                if (!File.Exists(resolvedPath))
                    return false;

                var config = LoadIniConfiguration(resolvedPath);
                return config.Sections.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        public override bool RestoreOriginalConfig(Game game)
        {
            return RestoreBackup(game.ConfigFilePath, true);
        }

        protected override bool SelectiveRestoreFromBackup(string currentConfigPath, string backupConfigPath)
        {
            try
            {
                var currentConfig = LoadIniConfiguration(currentConfigPath);
                var backupConfig = LoadIniConfiguration(backupConfigPath);

                var selectivelyRestoredConfig = MergeConfigurations(currentConfig, backupConfig);
                return SaveIniConfiguration(selectivelyRestoredConfig, currentConfigPath);
            }
            catch
            {
                return false;
            }
        }

        // New methods for metadata-based functionality
        public GameOptimizedSettings GetOptimizedSettings()
        {
            return m_optimizedSettings;
        }

        public GameOptimizedSettings RefreshOptimizedSettingsFromFile()
        {
            try
            {
                // Must match the stored game name exactly, including the ® sign.
                var game = GamesConfig.Manager.GetGameConfig("Overwatch® 2");
                if (game == null || string.IsNullOrEmpty(game.ConfigFilePath))
                    return m_optimizedSettings;

                // Resolve placeholders in the stored path
                string resolvedConfigPath = ResolveConfigPath(game.ConfigFilePath);

                bool fileExists = File.Exists(resolvedConfigPath);
                m_optimizedSettings.ConfigFileExists = fileExists;

                if (fileExists)
                {
                    // Reload settings from current config file
                    var currentUserConfig = LoadIniConfiguration(resolvedConfigPath);

                    // Re-populate the optimized settings with fresh data from current config
                    RefreshCurrentValuesFromConfig(currentUserConfig);
                }

                return m_optimizedSettings;
            }
            catch
            {
                // Return last known settings on error
                return m_optimizedSettings;
            }
        }

        private void RefreshCurrentValuesFromConfig(OverwatchConfiguration currentUserConfig)
        {
            try
            {
                // Get the game configuration to find the optimized profile path
                var game = GamesConfig.Manager.GetGameConfig("Overwatch® 2");
                if (game == null || string.IsNullOrEmpty(game.OptimizedProfile))
                    return;

                string optimizedConfigPath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);
                // Flattened across sections, so a key present in several sections takes the value
                // from the last section read.
                Dictionary<string, string> currentSettings = [];
                Dictionary<string, string> optimizedSettings = [];

                // Flatten all current settings from user's config
                foreach (var section in currentUserConfig.Sections.Values)
                {
                    foreach (var setting in section.Settings)
                    {
                        currentSettings[setting.Key] = setting.Value;
                    }
                }

                // Load optimized profile to get the correct optimized values (not from metadata file)
                if (File.Exists(optimizedConfigPath))
                {
                    var optimizedConfig = LoadIniConfiguration(optimizedConfigPath);

                    foreach (var section in optimizedConfig.Sections.Values)
                    {
                        foreach (var setting in section.Settings)
                        {
                            optimizedSettings[setting.Key] = setting.Value;
                        }
                    }
                }

                foreach (var variable in m_optimizedSettings.Keys.ToList())
                {
                    // Update current value from user's config
                    if (currentSettings.ContainsKey(variable))
                    {
                        m_optimizedSettings[variable].CurrentValue = currentSettings[variable];
                    }
                    else
                    {
                        // Setting doesn't exist in user's config - use the default game value
                        m_optimizedSettings[variable].CurrentValue = GameDefaultValue;
                    }

                    // Update optimized value from the optimized profile (not from metadata file)
                    if (optimizedSettings.ContainsKey(variable))
                    {
                        m_optimizedSettings[variable].OptimizedValue = optimizedSettings[variable];
                    }
                }
            }
            catch
            {
                // If there's any error, update just the current values from user's config
                Dictionary<string, string> currentSettings = [];

                foreach (var section in currentUserConfig.Sections.Values)
                {
                    foreach (var setting in section.Settings)
                    {
                        currentSettings[setting.Key] = setting.Value;
                    }
                }

                foreach (var variable in m_optimizedSettings.Keys.ToList())
                {
                    if (currentSettings.ContainsKey(variable))
                    {
                        m_optimizedSettings[variable].CurrentValue = currentSettings[variable];
                    }
                    else
                    {
                        // Setting doesn't exist in user's config - use the default game value
                        m_optimizedSettings[variable].CurrentValue = GameDefaultValue;
                    }
                }
            }
        }

        private void PopulateOptimizedSettingsFromGame(Game game)
        {
            try
            {
                // Resolve placeholders in the stored path
                string resolvedConfigPath = ResolveConfigPath(game.ConfigFilePath);
                string optimizedProfilePath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);

                if (!File.Exists(resolvedConfigPath))
                {
                    // Mark config file as not existing
                    m_optimizedSettings.ConfigFileExists = false;
                    return;
                }

                if (!File.Exists(optimizedProfilePath))
                {
                    return;
                }

                var userConfig = LoadIniConfiguration(resolvedConfigPath);
                var optimizedConfig = LoadIniConfiguration(optimizedProfilePath);

                // Determine which sections are optimizable
                DetermineOptimizableSections(userConfig, optimizedConfig);

                // Populate the optimized settings with current and optimized values
                PopulateOptimizableSettings(userConfig, optimizedConfig);
            }
            catch
            {
                // If there's any error reading the source optimized config, just return the metadata without current values
            }
        }

        /// <summary>
        /// Only sections marked by DetermineOptimizableSections get fresh values, so a section that
        /// already matches the profile keeps its metadata values.
        /// </summary>
        private void PopulateOptimizableSettings(OverwatchConfiguration userConfig, OverwatchConfiguration optimizedConfig)
        {
            // Go through each section in the optimized config
            foreach (var optimizedSection in optimizedConfig.Sections.Values)
            {
                // Only process sections that are in our optimizable sections list
                if (!IsOptimizableSection(optimizedSection.SectionName))
                    continue;

                // If the user config has this section, compare settings
                if (userConfig.Sections.ContainsKey(optimizedSection.SectionName))
                {
                    PopulateSectionSettings(userConfig.Sections[optimizedSection.SectionName], optimizedSection);
                }
                else
                {
                    // Section doesn't exist in current config, populate with just optimized values
                    PopulateNewSectionSettings(optimizedSection);
                }
            }
        }

        /// <summary>
        /// Every key of the profile section is passed on, including ones outside the metadata.
        /// </summary>
        private void PopulateSectionSettings(OverwatchSection userSection, OverwatchSection optimizedSection)
        {
            // Go through each optimized setting in this section
            foreach (var optimizedSetting in optimizedSection.Settings)
            {
                string settingName = optimizedSetting.Key;
                string optimizedValue = optimizedSetting.Value;
                string currentValue;

                // Check if user has this setting
                if (userSection.Settings.ContainsKey(optimizedSetting.Key))
                {
                    currentValue = userSection.Settings[optimizedSetting.Key];
                }
                else
                {
                    // Setting doesn't exist in current config - use the default game value
                    currentValue = GameDefaultValue;
                }

                // Update the optimized settings
                SettingsMetadataParser.UpdateSettingValues(m_optimizedSettings, settingName, currentValue, optimizedValue);
            }
        }

        private void PopulateNewSectionSettings(OverwatchSection optimizedSection)
        {
            // Go through each optimized setting in this section
            foreach (var optimizedSetting in optimizedSection.Settings)
            {
                string settingName = optimizedSetting.Key;
                string optimizedValue = optimizedSetting.Value;
                string currentValue = GameDefaultValue;

                // Update the optimized settings
                SettingsMetadataParser.UpdateSettingValues(m_optimizedSettings, settingName, currentValue, optimizedValue);
            }
        }

        // Deep copy methods for INI structures
        private OverwatchConfiguration DeepCopy(OverwatchConfiguration config)
        {
            var copy = new OverwatchConfiguration();

            foreach (var section in config.Sections.Values)
            {
                copy.Sections[section.SectionName] = DeepCopy(section);
            }

            return copy;
        }

        /// <summary>
        /// Copies the settings dictionary so merges cannot change the loaded source configuration.
        /// </summary>
        private OverwatchSection DeepCopy(OverwatchSection section)
        {
            return new OverwatchSection
            {
                SectionName = section.SectionName,
                Settings = new Dictionary<string, string>(section.Settings)
            };
        }
    }

    public class OverwatchConfiguration
    {
        public Dictionary<string, OverwatchSection> Sections { get; set; } = [];
    }

    public class OverwatchSection
    {
        public string SectionName { get; set; } = string.Empty;
        public Dictionary<string, string> Settings { get; set; } = [];
    }
}
