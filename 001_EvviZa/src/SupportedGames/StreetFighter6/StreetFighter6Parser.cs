using EvviZa.SupportedGames.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EvviZa.SupportedGames.StreetFighter6
{
    /// <summary>
    /// INI-style parser and merger for Street Fighter 6. It applies an optimized profile to the
    /// user's file section by section, never touching the excluded display and adapter sections,
    /// and tracks the current and recommended value of each setting listed in the metadata file.
    /// </summary>
    public class StreetFighter6Parser : BaseGameProfileParser
    {
        private readonly HashSet<string> m_optimizableSections = [];
        private GameOptimizedSettings m_optimizedSettings = new GameOptimizedSettings();
        private static readonly string s_metadataPath = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "",
            "OptimizedProfiles",
            "Street Fighter 6",
            "SettingsMetadata.json"
        );

        // Define sections that should NEVER be optimized - protect user's personal settings
		// Render/Adapter, Render/Display: Trust user's Render settings
        private readonly static HashSet<string> s_excludedSections = new(StringComparer.OrdinalIgnoreCase)
        {
			"Render/Adapter",
			"Render/Display"
        };

        /// <summary>
        /// The metadata decides which keys count as optimizable settings. When a game is given, its
        /// current and profile values are read right away, so the settings list is filled in before
        /// any optimize call.
        /// </summary>
        public StreetFighter6Parser(Game? game)
        {
            // Load settings metadata first
            m_optimizedSettings = SettingsMetadataParser.ParseSettingsMetadata(s_metadataPath);
            
            // Populate with actual values from game files
            if (game != null)
            {
                PopulateOptimizedSettingsFromGame(game);
            }
        }

        /// <summary>
        /// This set is only valid after DetermineOptimizableSections has run, which happens during
        /// construction, merging and selective restore.
        /// </summary>
        protected override string[] GetOptimizableGroups()
        {
            return [.. m_optimizableSections];
        }

        /// <summary>
        /// A section qualifies only if it is not excluded and either is missing from the user's
        /// file or has at least one key that is missing there or differs. For example, a profile
        /// with [Graphics] Quality=Low against a user value of High adds "Graphics".
        /// </summary>
        private void DetermineOptimizableSections(StreetFighter6Configuration userConfig, StreetFighter6Configuration optimizedConfig)
        {
            m_optimizableSections.Clear();

            // Start with sections in the optimized profile that are NOT excluded
            foreach (var section in optimizedConfig.Sections.Keys)
            {
                if (!s_excludedSections.Contains(section))
                {
                    // Check if this section has differences worth optimizing
                    if (userConfig.Sections.ContainsKey(section))
                    {
                        // Section exists in user's config - check for actual differences
                        if (HasSectionDifferences(userConfig.Sections[section], optimizedConfig.Sections[section]))
                        {
                            m_optimizableSections.Add(section);
                        }
                    }
                    else
                    {
                        // User doesn't have this section but optimized version does
                        // This is good - add the performance setting they might be missing
                        m_optimizableSections.Add(section);
                    }
                }
                // If section is in s_excludedSections, we skip it entirely - protecting user settings
            }
        }

        /// <summary>
        /// Values are compared as exact strings, so "1" and "1.0", or a case difference, count as
        /// different. Keys that exist only in the user's section are ignored.
        /// </summary>
        private bool HasSectionDifferences(StreetFighter6Section userSection, StreetFighter6Section optimizedSection)
        {
            // Check if any of the optimized settings differ from user's current settings
            foreach (var setting in optimizedSection.Settings)
            {
                if (userSection.Settings.ContainsKey(setting.Key))
                {
                    if (userSection.Settings[setting.Key] != setting.Value)
                    {
                        return true; // Found at least one optimization opportunity
                    }
                }
                else
                {
                    // User doesn't have this setting, optimized version adds it
                    return true;
                }
            }
            return false;
        }

        private bool IsOptimizableSection(string sectionName)
        {
            return m_optimizableSections.Contains(sectionName);
        }

        /// <summary>
        /// Validates both files before making a backup, so a missing file never leaves a stray
        /// backup behind. If anything throws after that, the backup is restored without the
        /// selective merge.
        /// </summary>
        public override bool OptimizeGameConfig(Game game)
        {
            bool backupCreated = false;
            try
            {
                var userConfigPath = ResolveConfigPath(game.ConfigFilePath);
                var profilePath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);

                // Validate files exist BEFORE creating backup
                if (!File.Exists(userConfigPath))
                {
                    throw new FileNotFoundException($"User config file not found: {userConfigPath}");
                }

                if (!File.Exists(profilePath))
                {
                    throw new FileNotFoundException($"Optimized profile not found: {profilePath}");
                }

                // Create backup of original config only if validation passes
                if (!CreateBackup(userConfigPath))
                {
                    return false;
                }
                backupCreated = true;

                // Load both configurations
                var userConfig = LoadConfiguration(userConfigPath);
                var optimizedConfig = LoadConfiguration(profilePath);

                // Merge optimized settings into user config while preserving user settings
                var mergedConfig = MergeConfigurations(userConfig, optimizedConfig);

                // Save the merged config
                if (!SaveConfiguration(mergedConfig, userConfigPath))
                {
                    throw new IOException($"Could not write {userConfigPath}");
                }
                return true;
            }
            catch (Exception)
            {
                // Try to restore from this run's backup on failure
                if (backupCreated)
                {
                    RestoreBackup(game.ConfigFilePath, false);
                }
                return false;
            }
        }

        /// <summary>
        /// Minimal INI reader. Lines starting with ; or # are dropped, keys before the first
        /// section header are ignored, and values are split at the first '=' only, so "a=b=c" gives
        /// key a and value "b=c". A repeated section header replaces the earlier section, and a
        /// repeated key keeps the last value.
        /// </summary>
        private StreetFighter6Configuration LoadConfiguration(string filePath)
        {
            var config = new StreetFighter6Configuration();
            var lines = File.ReadAllLines(filePath);
            StreetFighter6Section? currentSection = null;

            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();

                if (string.IsNullOrWhiteSpace(trimmedLine) || trimmedLine.StartsWith(';') || trimmedLine.StartsWith('#'))
                    continue;

                // Check for section header [SectionName]
                if (trimmedLine.StartsWith('[') && trimmedLine.EndsWith(']'))
                {
                    var sectionName = trimmedLine.Substring(1, trimmedLine.Length - 2);

                    // Accept any section name as Street Fighter 6 may have various sections
                    currentSection = new StreetFighter6Section { SectionName = sectionName };
                    config.Sections[sectionName] = currentSection;
                }
                else if (currentSection != null && trimmedLine.Contains('='))
                {
                    // Parse key=value pair
                    var parts = trimmedLine.Split(['='], 2);
                    if (parts.Length == 2)
                    {
                        var key = parts[0].Trim();
                        var value = parts[1].Trim();

                        currentSection.Settings[key] = value;
                    }
                }
            }

            return config;
        }

        /// <summary>
        /// Has a side effect: m_optimizableSections is recomputed for this pair. The user config is
        /// deep-copied so the caller's object is left unchanged.
        /// </summary>
        private StreetFighter6Configuration MergeConfigurations(StreetFighter6Configuration userConfig, StreetFighter6Configuration optimizedConfig)
        {
            // First determine which sections we should consider for optimization
            DetermineOptimizableSections(userConfig, optimizedConfig);

            var mergedConfig = DeepCopy(userConfig); // Start with user's complete configuration

            // Apply optimizations only to the sections we've determined are safe
            foreach (var profileSection in optimizedConfig.Sections)
            {
                // Check if this section should be optimized
                if (IsOptimizableSection(profileSection.Key))
                {
                    if (mergedConfig.Sections.ContainsKey(profileSection.Key))
                    {
                        // Merge settings within the optimizable section
                        UpdateSectionSettings(mergedConfig.Sections[profileSection.Key], profileSection.Value);
                    }
                    else
                    {
                        // Add optimizable section that user doesn't have
                        mergedConfig.Sections[profileSection.Key] = DeepCopy(profileSection.Value);
                    }
                }
                // If section is excluded, we skip it entirely - user's settings are preserved
            }

            return mergedConfig;
        }

        /// <summary>
        /// Rebuilds the section so that only metadata-listed keys are taken from the profile. A
        /// listed key the user has but the profile lacks is dropped from the result instead of
        /// being kept. Unlisted user keys keep their values, and unlisted keys that appear only in
        /// the profile are never added.
        /// </summary>
        private void UpdateSectionSettings(StreetFighter6Section userSection, StreetFighter6Section optimizedSection)
        {
            var finalSettings = new Dictionary<string, string>();
            
            // First, add all user's existing settings (preserving non-optimized ones)
            foreach (var setting in userSection.Settings)
            {
                if (m_optimizedSettings.ContainsKey(setting.Key))
                {
                    // If it's an optimizable setting, use the optimized value if available
                    if (optimizedSection.Settings.ContainsKey(setting.Key))
                    {
                        finalSettings[setting.Key] = optimizedSection.Settings[setting.Key];
                    }
                }
                else
                {
                    // User's setting is not in our optimization list, preserve it
                    finalSettings[setting.Key] = setting.Value;
                }
            }
            
            // Then, add any optimized settings that user doesn't have but we support
            foreach (var optimizableSetting in m_optimizedSettings.Keys)
            {
                if (!userSection.Settings.ContainsKey(optimizableSetting) && 
                    optimizedSection.Settings.ContainsKey(optimizableSetting))
                {
                    finalSettings[optimizableSetting] = optimizedSection.Settings[optimizableSetting];
                }
            }
            
            // Update the user section with final merged settings
            userSection.Settings.Clear();
            foreach (var setting in finalSettings)
            {
                userSection.Settings[setting.Key] = setting.Value;
            }
        }

        /// <summary>
        /// Rebuilds the file from the parsed model only. Comments, blank lines and keys outside any
        /// section are lost, and sections and keys are written in dictionary enumeration order.
        /// </summary>
        private bool SaveConfiguration(StreetFighter6Configuration config, string filePath)
        {
            try
            {
                var sb = new StringBuilder();

                foreach (var section in config.Sections)
                {
                    // Write section header
                    sb.AppendLine($"[{section.Key}]");

                    // Write settings
                    foreach (var setting in section.Value.Settings)
                    {
                        sb.AppendLine($"{setting.Key}={setting.Value}");
                    }
                }

                File.WriteAllText(filePath, sb.ToString());
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override GameProfileFormat GetSupportedFormat()
        {
            return GameProfileFormat.Ini; // Street Fighter 6 uses custom INI format
        }

        /// <summary>
        /// A file counts as valid if it parses into at least one section, so a file with only
        /// comments or bare keys is rejected.
        /// </summary>
        public override bool ValidateConfiguration(string configPath)
        {
            try
            {
                var resolvedPath = ResolveConfigPath(configPath);

                if (!File.Exists(resolvedPath))
                    return false;

                var config = LoadConfiguration(resolvedPath);
                return config.Sections.Count > 0; // Should have at least one section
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

        /// <summary>
        /// Reuses the optimize merge with the backup as the "profile". The optimizable sections are
        /// recomputed against the backup, and the backup's values for metadata-listed keys
        /// overwrite the current ones.
        /// </summary>
        protected override bool SelectiveRestoreFromBackup(string currentConfigPath, string backupConfigPath)
        {
            try
            {
                var currentConfig = LoadConfiguration(currentConfigPath);
                var backupConfig = LoadConfiguration(backupConfigPath);

                // Selectively restore only the optimized settings while preserving other user modifications
                var restoredConfig = MergeConfigurations(currentConfig, backupConfig);

                return SaveConfiguration(restoredConfig, currentConfigPath);
            }
            catch
            {
                return false;
            }
        }

        public GameOptimizedSettings GetOptimizedSettings()
        {
            return m_optimizedSettings;
        }

        /// <summary>
        /// Always returns the same shared settings object, updated in place. The game is looked up
        /// by its exact registered name, which must match the key used in GamesModel.
        /// </summary>
        public GameOptimizedSettings RefreshOptimizedSettingsFromFile()
        {
            try
            {
                var game = GamesConfig.Manager.GetGameConfig("Street Fighter™ 6");
                if (game == null || string.IsNullOrEmpty(game.ConfigFilePath))
                {
                    return m_optimizedSettings;
                }

                var userConfigPath = ResolveConfigPath(game.ConfigFilePath);

                // Check if config file exists
                var configExists = File.Exists(userConfigPath);
                m_optimizedSettings.ConfigFileExists = configExists;

                if (!configExists)
                {
                    return m_optimizedSettings;
                }

                var currentConfig = LoadConfiguration(userConfigPath);
                RefreshCurrentValuesFromConfig(currentConfig);

                return m_optimizedSettings;
            }
            catch
            {
                return m_optimizedSettings;
            }
        }

        /// <summary>
        /// Flattens all sections into one key map, so if the same key appears in two sections, the
        /// later section's value wins. Tracked keys missing from the user's file are shown as
        /// GameDefaultValue.
        /// </summary>
        private void RefreshCurrentValuesFromConfig(StreetFighter6Configuration currentUserConfig)
        {
            try
            {
                // Get the current game to find the optimized profile path
                var game = GamesConfig.Manager.GetGameConfig("Street Fighter™ 6");
                if (game == null || string.IsNullOrEmpty(game.OptimizedProfile))
                {
                    return;
                }

                var profilePath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);

                // Extract user's current settings - need to convert section properties to flat key/value
                var userSettings = new Dictionary<string, string>();
                foreach (var section in currentUserConfig.Sections)
                {
                    foreach (var setting in section.Value.Settings)
                    {
                        if (!string.IsNullOrEmpty(setting.Key))
                        {
                            userSettings[setting.Key] = setting.Value;
                        }
                    }
                }

                // Extract optimized profile settings
                var optimizedSettings = new Dictionary<string, string>();
                if (File.Exists(profilePath))
                {
                    var optimizedConfig = LoadConfiguration(profilePath);
                    foreach (var section in optimizedConfig.Sections)
                    {
                        foreach (var setting in section.Value.Settings)
                        {
                            if (!string.IsNullOrEmpty(setting.Key))
                            {
                                optimizedSettings[setting.Key] = setting.Value;
                            }
                        }
                    }
                }

                // Update current values for all settings we track
                foreach (var settingKey in m_optimizedSettings.Keys.ToList())
                {
                    if (userSettings.ContainsKey(settingKey))
                    {
                        var currentValue = userSettings[settingKey] ?? "";
                        // Use the direct value without transformation for Street Fighter 6
                        m_optimizedSettings[settingKey].CurrentValue = currentValue;
                    }
                    else
                    {
                        // Setting doesn't exist in config, mark as game default
                        m_optimizedSettings[settingKey].CurrentValue = GameDefaultValue;
                    }

                    // Always update optimized values if available
                    if (optimizedSettings.ContainsKey(settingKey))
                    {
                        var optimizedValue = optimizedSettings[settingKey] ?? "";
                        // Use the direct value without transformation for Street Fighter 6
                        m_optimizedSettings[settingKey].OptimizedValue = optimizedValue;
                    }
                }
            }
            catch
            {
                // If we can't read optimized settings, at least refresh current values
                var userSettings = new Dictionary<string, string>();
                foreach (var section in currentUserConfig.Sections)
                {
                    foreach (var setting in section.Value.Settings)
                    {
                        if (!string.IsNullOrEmpty(setting.Key))
                        {
                            userSettings[setting.Key] = setting.Value;
                        }
                    }
                }

                foreach (var settingKey in m_optimizedSettings.Keys.ToList())
                {
                    if (userSettings.ContainsKey(settingKey))
                    {
                        var currentValue = userSettings[settingKey] ?? "";
                        // Use the direct value without transformation for Street Fighter 6
                        m_optimizedSettings[settingKey].CurrentValue = currentValue;
                    }
                    else
                    {
                        m_optimizedSettings[settingKey].CurrentValue = GameDefaultValue;
                    }
                }
            }
        }
        /// <summary>
        /// Any failure keeps the metadata defaults. A missing user file sets ConfigFileExists to
        /// false, but a missing profile leaves that flag untouched.
        /// </summary>
        private void PopulateOptimizedSettingsFromGame(Game game)
        {
            try
            {
                var userConfigPath = ResolveConfigPath(game.ConfigFilePath);
                var profilePath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);

                if (!File.Exists(userConfigPath))
                {
                    m_optimizedSettings.ConfigFileExists = false;
                    return;
                }

                if (!File.Exists(profilePath))
                {
                    return; // Keep the metadata default values
                }

                var userConfig = LoadConfiguration(userConfigPath);
                var optimizedConfig = LoadConfiguration(profilePath);

                // Determine optimizable sections first
                DetermineOptimizableSections(userConfig, optimizedConfig);

                // Populate current values and optimized values
                PopulateOptimizableSettings(userConfig, optimizedConfig);
            }
            catch
            {
                // If we can't read the files, keep the metadata default values
            }
        }

        /// <summary>
        /// Every profile section present in the user's file is reported, including one that already
        /// matches. Profile-only sections do not update the displayed values.
        /// </summary>
        private void PopulateOptimizableSettings(StreetFighter6Configuration userConfig, StreetFighter6Configuration optimizedConfig)
        {
            // Iterate through the optimized profile sections
            foreach (var optimizedSection in optimizedConfig.Sections)
            {
                if (userConfig.Sections.ContainsKey(optimizedSection.Key))
                {
                    var userSection = userConfig.Sections[optimizedSection.Key];
                    PopulateSectionSettings(userSection, optimizedSection.Value);
                }
            }
        }

        /// <summary>
        /// Profile keys missing from the user's section are skipped, so their displayed values stay
        /// at the metadata defaults.
        /// </summary>
        private void PopulateSectionSettings(StreetFighter6Section userSection, StreetFighter6Section optimizedSection)
        {
            // Iterate through the optimized profile settings for this section
            foreach (var optimizedSetting in optimizedSection.Settings)
            {
                if (userSection.Settings.ContainsKey(optimizedSetting.Key))
                {
                    var currentValue = userSection.Settings[optimizedSetting.Key] ?? GameDefaultValue;
                    var optValue = optimizedSetting.Value ?? GameDefaultValue;

                    // Update current and optimized values
                    SettingsMetadataParser.UpdateSettingValues(m_optimizedSettings, optimizedSetting.Key, currentValue, optValue);
                }
                // If the user doesn't have this setting, we keep the metadata default value
            }
        }

        /// <summary>
        /// Copies the configuration and section types one level deep, with new dictionaries whose
        /// strings are shared. Any other type is returned as the same reference.
        /// </summary>
        private T DeepCopy<T>(T obj)
        {
            switch (obj)
            {
                case StreetFighter6Configuration originalConfig:
                {
                    var newConfig = new StreetFighter6Configuration();

                    foreach (var section in originalConfig.Sections)
                    {
                        var newSection = new StreetFighter6Section
                        {
                            SectionName = section.Value.SectionName,
                            Settings = new Dictionary<string, string>(section.Value.Settings)
                        };

                        newConfig.Sections[section.Key] = newSection;
                    }

                    return (T)(object)newConfig;
                }

                case StreetFighter6Section originalSection:
                    return (T)(object)new StreetFighter6Section
                    {
                        SectionName = originalSection.SectionName,
                        Settings = new Dictionary<string, string>(originalSection.Settings)
                    };

                default:
                    return obj; // For simple types
            }
        }
    }
}
