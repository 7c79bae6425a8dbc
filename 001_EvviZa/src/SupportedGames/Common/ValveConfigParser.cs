using System.Text;
using System.Text.RegularExpressions;

namespace EvviZa.SupportedGames.Common
{
    // Valve-specific parser implementation
    public class ValveConfigParser : BaseGameProfileParser
    {
        // Track which settings from the optimized profile will be applied
        protected HashSet<string> m_optimizableSettings = new HashSet<string>();
        
        // Value object to track optimized settings
        protected GameOptimizedSettings m_optimizedSettings = new GameOptimizedSettings();
        
        /// <summary>
        /// Kept so RefreshOptimizedSettingsFromFile can look the game up again later.
        /// </summary>
        protected string m_gameName = "";
        protected string m_metadataPath = "";
        
        // Constructor to auto-populate optimized settings
        public ValveConfigParser(Game? game, string gameName, string metadataPath)
        {
            m_gameName = gameName;
            m_metadataPath = metadataPath;
            
            // With no metadata file the settings stay empty, so MergeConfigurations treats every
            // user key as non-optimizable and adds nothing new.
            if (File.Exists(metadataPath))
            {
                // Parse metadata from file if available
                m_optimizedSettings = SettingsMetadataParser.ParseSettingsMetadata(metadataPath);
            }

            if (game != null)
            {
                // This runs after the metadata parse because it only updates schemas that the
                // metadata already created.
                PopulateOptimizedSettingsFromGame(game);
            } 
        }
        
        protected override string[] GetOptimizableGroups()
        {
            return m_optimizableSettings.ToArray();
        }
        
        // Direct config file handling methods
        protected ValveConfiguration LoadConfiguration(string filePath)
        {
            var config = new ValveConfiguration();
            
            if (!File.Exists(filePath))
                return config;
                
            // Splitting on both CR and LF with RemoveEmptyEntries handles CRLF and LF files alike.
            string[] lines = File.ReadAllText(filePath).Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
            
            foreach (var line in lines)
            {
                string trimmedLine = line.Trim();
                if (!string.IsNullOrWhiteSpace(trimmedLine) && trimmedLine != "{" && trimmedLine != "}")
                {
                    // Only lines of the form "key" "value" on one line are read, and the root key
                    // alone on its line before them; comments, nested blocks and unquoted tokens are
                    // skipped. Keys cannot be empty, but values can.
                    var match = Regex.Match(trimmedLine, @"""([^""]+)""\s+""([^""]*)""");
                    var rootMatch = Regex.Match(trimmedLine, @"^""([^""]+)""$");
                    if (rootMatch.Success && config.Settings.Count == 0)
                    {
                        config.RootKey = rootMatch.Groups[1].Value;
                    }
                    else if (match.Success)
                    {
                        string key = match.Groups[1].Value;
                        string value = match.Groups[2].Value;
                        
                        // A key that repeats keeps the position of its first occurrence and
                        // the value of its last, through the indexer's replace-in-place rule.
                        config.Settings[key] = value;
                    }
                }
            }
            
            return config;
        }
        
        protected bool SaveConfiguration(ValveConfiguration config, string filePath)
        {
            try
            {
                var sb = new StringBuilder();
                
                // Preserve the original root key
                sb.AppendLine($"\"{config.RootKey}\"");
                sb.AppendLine("{");
                
                foreach (var setting in config.Settings)
                {
                    // Keys and values are written without escaping, which matches the reader,
                    // since the reader never accepts embedded quotes either.
                    sb.AppendLine($"\t\"{setting.Key}\"\t\t\"{setting.Value}\"");
                }
                
                sb.AppendLine("}");
                File.WriteAllText(filePath, sb.ToString());
                return true;
            }
            catch
            {
                // Write failures come back as false rather than an exception, so callers must
                // check the result.
                return false;
            }
        }

        protected void DetermineOptimizableSettings(
            ValveConfiguration userConfig, ValveConfiguration optimizedConfig)
        {
            // This set feeds GetOptimizableGroups and PopulateOptimizableSettings, and it is
            // rebuilt from scratch on each call.
            m_optimizableSettings.Clear();
            
            foreach (var optimizedSetting in optimizedConfig.Settings)
            {
                // If user doesn't have this setting, it's optimizable
                if (!userConfig.Settings.ContainsKey(optimizedSetting.Key))
                {
                    m_optimizableSettings.Add(optimizedSetting.Key);
                    continue;
                }
                
                // If values differ, this setting could theoretically be optimized
                if (userConfig.Settings[optimizedSetting.Key] != optimizedSetting.Value)
                {
                    m_optimizableSettings.Add(optimizedSetting.Key);
                }
            }
        }
        
        /// <summary>
        /// Output order: user keys in their original order come first, then new keys in metadata
        /// order. For a metadata key present in the user config but absent from optimizedConfig,
        /// neither branch writes it, so that key is dropped from the result.
        /// </summary>
        protected ValveConfiguration MergeConfigurations(ValveConfiguration userConfig, ValveConfiguration optimizedConfig)
        {
            var mergedConfig = new ValveConfiguration();
            
            // Preserve user's root key
            mergedConfig.RootKey = userConfig.RootKey;
            
            // Start with user's settings to preserve order and their customizations
            foreach (var setting in userConfig.Settings)
            {
                // Check if this setting is in our optimizable settings list
                if (m_optimizedSettings.ContainsKey(setting.Key))
                {
                    // This setting can be optimized - use optimized value if available
                    if (optimizedConfig.Settings.ContainsKey(setting.Key))
                    {
                        mergedConfig.Settings[setting.Key] = optimizedConfig.Settings[setting.Key];
                    }
                }
                else
                {
                    // Setting is not optimizable - preserve user's setting
                    mergedConfig.Settings[setting.Key] = setting.Value;
                }
            }
            
            // Add any optimizable settings that user's config doesn't have yet
            foreach (var optimizedSetting in m_optimizedSettings.Keys)
            {
                // Keys found only in the metadata, and in neither config, are never written.
                if (!userConfig.Settings.ContainsKey(optimizedSetting) && 
                    optimizedConfig.Settings.ContainsKey(optimizedSetting))
                {
                    mergedConfig.Settings[optimizedSetting] = optimizedConfig.Settings[optimizedSetting];
                }
            }
            
            return mergedConfig;
        }

        
        // Implement IGameProfileParser interface
        public override bool OptimizeGameConfig(Game game)
        {
            bool backupCreated = false;
            try
            {
                string userConfigPath = ResolveConfigPath(game.ConfigFilePath);
                string optimizedProfilePath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);
                
                if (!File.Exists(userConfigPath))
                    throw new FileNotFoundException("User config file not found: " + userConfigPath);
                    
                if (!File.Exists(optimizedProfilePath))
                    throw new FileNotFoundException("Optimized profile not found: " + optimizedProfilePath);
                    
                // Create backup before modifying
                if (!CreateBackup(userConfigPath))
                    return false; // Don't proceed if backup failed
                backupCreated = true;
                
                // Load configurations
                ValveConfiguration userConfig = LoadConfiguration(userConfigPath);
                ValveConfiguration optimizedConfig = LoadConfiguration(optimizedProfilePath);

                // Only settings named in the metadata are replaced; every other user line passes
                // through unchanged.
                ValveConfiguration mergedConfig = MergeConfigurations(userConfig, optimizedConfig);
                
                // Save merged configuration
                if (!SaveConfiguration(mergedConfig, userConfigPath))
                    throw new IOException("Could not write " + userConfigPath);
                return true;
            }
            catch (Exception)
            {
                // If there's an error after this run's backup, restore from it
                if (backupCreated)
                    RestoreBackup(game.ConfigFilePath, selectiveRestore: false);
                return false;
            }
        }

        public override bool RestoreOriginalConfig(Game game)
        {   
            // Use selective restore: preserve optimizable settings from current config, restore non-optimizable from backup
            return RestoreBackup(game.ConfigFilePath, selectiveRestore: true);
        }
        
        // Override the SelectiveRestoreFromBackup method to implement Valve config format
        protected override bool SelectiveRestoreFromBackup(string currentConfigPath, string backupConfigPath)
        {
            try
            {   
                ValveConfiguration currentConfig = LoadConfiguration(currentConfigPath);
                ValveConfiguration backupConfig = LoadConfiguration(backupConfigPath);
                
                // Merge both configs using correct optimization logic
                ValveConfiguration mergedConfig = MergeConfigurations(currentConfig, backupConfig);
                
                // Save the merged configuration
                return SaveConfiguration(mergedConfig, currentConfigPath);
            }   
            catch
            {
                return false;
            }
        }
        
        public override bool ValidateConfiguration(string configPath)
        {
            try
            {
                string resolvedPath = ResolveConfigPath(configPath);
                if (!File.Exists(resolvedPath))
                    return false;
                
                ValveConfiguration config = LoadConfiguration(resolvedPath);
                // A file that parses to only a root key, or to nothing, counts as invalid.
                return config.Settings.Count > 0;
            }
            catch
            {
                return false;
            }
        }
        
        public override GameProfileFormat GetSupportedFormat()
        {
            return GameProfileFormat.KeyValue;
        }
        
        // Optimized settings accessors
        public GameOptimizedSettings GetOptimizedSettings()
        {
            return m_optimizedSettings;
        }
        
        public GameOptimizedSettings RefreshOptimizedSettingsFromFile()
        {
            try
            {
                // Load fresh config from disk
                var game = GamesConfig.Manager.GetGameConfig(m_gameName);
                if (game == null || string.IsNullOrEmpty(game.ConfigFilePath))
                {
                    return m_optimizedSettings; // Return existing settings if can't load fresh
                }
                
                string configPath = ResolveConfigPath(game.ConfigFilePath);
                bool configExists = File.Exists(configPath);
                
                // Set ConfigFileExists flag
                m_optimizedSettings.ConfigFileExists = configExists;
                
                if (!configExists)
                {
                    return m_optimizedSettings; // Return early if config file doesn't exist
                }
                
                // Load and populate fresh settings
                ValveConfiguration freshConfig = LoadConfiguration(configPath);
                // Only CurrentValue and OptimizedValue of existing schemas change; the metadata
                // itself is not re-read.
                RefreshCurrentValuesFromConfig(freshConfig);
                return m_optimizedSettings;
            }
            catch
            {
                return m_optimizedSettings; // Return existing settings on error
            }
        }
        protected void RefreshCurrentValuesFromConfig(ValveConfiguration currentUserConfig)
        {
            try
            {
                // Load optimized profile to get optimized values
                var game = GamesConfig.Manager.GetGameConfig(m_gameName);
                if (game == null || string.IsNullOrEmpty(game.OptimizedProfile))
                {
                    return;
                }

                string optimizedProfilePath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);
                ValveConfiguration? optimizedConfig = null;
                
                if (File.Exists(optimizedProfilePath))
                {
                    optimizedConfig = LoadConfiguration(optimizedProfilePath);
                }
                
                // Update current and optimized values for settings that exist in the config
                foreach (var settingName in m_optimizedSettings.Keys.ToList())
                {
                    // Update current value from user's config
                    if (currentUserConfig.Settings.ContainsKey(settingName))
                    {
                        m_optimizedSettings[settingName].CurrentValue = currentUserConfig.Settings[settingName];
                    }
                    else
                    {
                        // Setting doesn't exist in user's config, use valve default
                        m_optimizedSettings[settingName].CurrentValue = GameDefaultValue;
                    }
                    
                    // Update optimized value from optimized profile
                    if (optimizedConfig != null && optimizedConfig.Settings.ContainsKey(settingName))
                    {
                        m_optimizedSettings[settingName].OptimizedValue = optimizedConfig.Settings[settingName];
                    }
                }
            }
            catch
            {
                // If file loading fails, fall back to using global default values
                foreach (var settingName in m_optimizedSettings.Keys.ToList())
                {
                    // Update current value from user's config if available
                    if (currentUserConfig.Settings.ContainsKey(settingName))
                    {
                        m_optimizedSettings[settingName].CurrentValue = currentUserConfig.Settings[settingName];
                    }
                    else
                    {
                        m_optimizedSettings[settingName].CurrentValue = GameDefaultValue;
                    }
                }
            }
        }
        
        protected void PopulateOptimizedSettingsFromGame(Game game)
        {
            try
            {
                string userConfigPath = ResolveConfigPath(game.ConfigFilePath);
                string optimizedProfilePath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);
                
                // Check if user config file exists
                if (!File.Exists(userConfigPath))
                {
                    // The flag is only set false here; a present config does not set it true on
                    // this path.
                    m_optimizedSettings.ConfigFileExists = false;
                    return;
                }
                
                // Check if optimized profile exists
                if (!File.Exists(optimizedProfilePath))
                {
                    return; // Can't be optimized without target profile
                }
                
                // Load both configurations
                ValveConfiguration userConfig = LoadConfiguration(userConfigPath);
                ValveConfiguration optimizedConfig = LoadConfiguration(optimizedProfilePath);
                
                // Determine which settings from optimized config will be applied
                DetermineOptimizableSettings(userConfig, optimizedConfig);
                
                // Update metadata with actual current and optimized values
                PopulateOptimizableSettings(userConfig, optimizedConfig);
            }
            catch
            {
                // If anything fails, leave the empty settings
            }
        }
        
        
        
        /// <summary>
        /// Runs only over keys where the profile differs from the user config or the user lacks the
        /// key, so matching settings keep their metadata values.
        /// </summary>
        protected void PopulateOptimizableSettings(ValveConfiguration userConfig, ValveConfiguration optimizedConfig)
        {          
            // Update metadata with actual values for optimizable settings
            foreach (var settingName in this.m_optimizableSettings)
            {
                string? currentValue = null;
                string? optimizedValue = null;
                
                // Get current value from user config
                if (userConfig.Settings.ContainsKey(settingName))
                {
                    currentValue = userConfig.Settings[settingName];
                }
                
                // Get optimized value from optimized profile
                if (optimizedConfig.Settings.ContainsKey(settingName))
                {
                    optimizedValue = optimizedConfig.Settings[settingName];
                }
                
                // Update the metadata with actual values using utility method
                SettingsMetadataParser.UpdateSettingValues(m_optimizedSettings, settingName, 
                    currentValue ?? GameDefaultValue, optimizedValue ?? GameDefaultValue);
            }
        }
    }
}
