using System.IO;
using System.Reflection;
using EvviZa.SupportedGames.Common;
using Newtonsoft.Json;

namespace EvviZa.SupportedGames.Cyberpunk2077
{

    /// <summary>
    /// One option entry of the game's JSON settings file, and the JSON Order values fix the
    /// property order when the file is written back.
    /// </summary>
    public class CyberpunkConfigOption
    {
        [JsonProperty("name", Order = 1)]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("type", Order = 2)]
        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// Nullable so that fields missing from an option stay null and are dropped on save by the
        /// null-ignoring serializer settings.
        /// </summary>
        [JsonProperty("is_dynamic", Order = 3)]
        public bool? IsDynamic { get; set; }

        /// <summary>
        /// Declared as object, so Newtonsoft gives JSON numbers back as long or double, booleans as
        /// bool and strings as string, which is why comparisons convert numbers first.
        /// </summary>
        [JsonProperty("value", Order = 4)]
        public object? Value { get; set; }

        [JsonProperty("index", Order = 5)]
        public int? Index { get; set; }

        [JsonProperty("default_value", Order = 6)]
        public object? DefaultValue { get; set; }

        [JsonProperty("default_index", Order = 7)]
        public int? DefaultIndex { get; set; }

        [JsonProperty("min_value", Order = 8)]
        public object? MinValue { get; set; }

        [JsonProperty("max_value", Order = 9)]
        public object? MaxValue { get; set; }

        [JsonProperty("step_value", Order = 10)]
        public object? StepValue { get; set; }

        [JsonProperty("values", Order = 11)]
        public List<object>? Values { get; set; }
    }

    /// <summary>
    /// Applies an optimized profile to the game's settings JSON group by group, and restores only
    /// the groups that differed.
    /// </summary>
    public class Cyberpunk2077Parser : BaseGameProfileParser
    {
        
        /// <summary>
        /// Rebuilt on every merge, so its contents always describe the most recent pair of
        /// configurations compared, including the restore path.
        /// </summary>
        private HashSet<string> m_optimizableGroups = new HashSet<string>();
        
        // Metadata and optimized settings
        private static readonly string s_metadataPath = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "",
            "OptimizedProfiles",
            "Cyberpunk 2077",
            "SettingsMetadata.json"
        );
        /// <summary>
        /// Replaced in the constructor; the empty instance only covers the field initializer.
        /// </summary>
        private GameOptimizedSettings m_optimizedSettings = new GameOptimizedSettings();

        /// <summary>
        /// Constructor - initializes optimized settings from metadata and populates from game config
        /// </summary>
        public Cyberpunk2077Parser(Game? game)
        {
            // The metadata is loaded before any population, because the population step only
            // updates entries that the metadata already defines.
            m_optimizedSettings = SettingsMetadataParser.ParseSettingsMetadata(s_metadataPath);
            
            // Populate optimized settings from the game configuration if provided
            if (game != null)
            {
                PopulateOptimizedSettingsFromGame(game);
            }
        }
        
        /// <summary>
        /// Returns a snapshot copy, so callers cannot change the set used by the merge.
        /// </summary>
        protected override string[] GetOptimizableGroups()
        {
            return m_optimizableGroups.ToArray();
        }
        
        /// <summary>
        /// Determines which groups are optimizable by comparing all groups and options from user config
        /// </summary>
        private void DetermineOptimizableGroups(CyberpunkConfiguration userConfig, CyberpunkConfiguration optimizedConfig)
        {
            // The set is cleared first so that groups from an earlier comparison do not stay
            // optimizable.
            m_optimizableGroups.Clear();
            
            // Get user config groups for comparison
            var userGroupsDict = userConfig.Data.ToDictionary(g => g.GroupName, g => g);
            
            // Build list of groups from the optimized profile
            foreach (var optimizedGroup in optimizedConfig.Data)
            {
                // Check if this group exists in user config
                if (userGroupsDict.ContainsKey(optimizedGroup.GroupName))
                {
                    // Check if there are any differences between user and optimized settings in this group
                    var userGroup = userGroupsDict[optimizedGroup.GroupName];
                    // A group that is present in both files is applied only if at least one shared
                    // option differs, so groups that already match are left untouched.
                    if (HasGroupDifferences(userGroup, optimizedGroup))
                    {
                        m_optimizableGroups.Add(optimizedGroup.GroupName);
                    }
                }
                else
                {
                    // If group doesn't exist in user config, it's definitely optimizable/addable
                    m_optimizableGroups.Add(optimizedGroup.GroupName);
                }
            }
        }
        
        /// <summary>
        /// Checks if there are any differences between user and optimized settings in a group
        /// </summary>
        private bool HasGroupDifferences(CyberpunkConfigGroup userGroup, CyberpunkConfigGroup optimizedGroup)
        {
            // ToDictionary throws on duplicate option names within a group, and the callers' catch
            // blocks then turn the whole operation into a failure.
            var userOptionsDict = userGroup.Options.ToDictionary(o => o.Name, o => o);
            
            foreach (var optimizedOption in optimizedGroup.Options)
            {
                // Options that exist only in the optimized profile do not count as a difference,
                // and the merge never adds them either.
                if (userOptionsDict.ContainsKey(optimizedOption.Name))
                {
                    var userOption = userOptionsDict[optimizedOption.Name];
                    
                    // Compare values
                    if (!AreValuesEqual(userOption.Value, optimizedOption.Value))
                    {
                        return true;
                    }
                    
                    // Compare indices if they exist
                    if (optimizedOption.Index.HasValue && userOption.Index.HasValue)
                    {
                        if (optimizedOption.Index.Value != userOption.Index.Value)
                        {
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Compares two option values for equality
        /// </summary>
        private bool AreValuesEqual(object? value1, object? value2)
        {
            // Two nulls count as equal, and exactly one null counts as different.
            if (value1 == null && value2 == null) return true;
            if (value1 == null || value2 == null) return false;
            
            // Handle numeric comparison
            if (IsNumeric(value1) && IsNumeric(value2))
            {
                // Numbers are compared as doubles, so a long 1 read from "1" and a double 1.0 read
                // from "1.0" are equal.
                return Convert.ToDouble(value1).Equals(Convert.ToDouble(value2));
            }
            
            // Anything that is not numeric falls back to Equals, so values of different kinds,
            // such as the string "1" and the number 1, never match.
            return value1.Equals(value2);
        }
        
        /// <summary>
        /// Checks if a value is numeric
        /// </summary>
        private bool IsNumeric(object? value)
        {
            return value is sbyte || value is byte || value is short || value is ushort ||
                   value is int || value is uint || value is long || value is ulong ||
                   value is float || value is double || value is decimal;
        }
        
        /// <summary>
        /// Checks if a group is in the optimizable groups list
        /// </summary>
        private bool IsOptimizableGroup(string groupName)
        {
            return m_optimizableGroups.Contains(groupName);
        }
        
        public override bool OptimizeGameConfig(Game game)
        {
            bool backupCreated = false;
            try
            {
                // Placeholders are resolved before the existence checks, so the checks test the
                // real file location.
                var userConfigPath = ResolveConfigPath(game.ConfigFilePath);
                var optimizedProfilePath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);
                
                if (!File.Exists(userConfigPath))
                    throw new FileNotFoundException($"User config file not found: {userConfigPath}");
                
                if (!File.Exists(optimizedProfilePath))
                    throw new FileNotFoundException($"Optimized profile not found: {optimizedProfilePath}");
                
                // Create backup before modifying using base class method
                if (!CreateBackup(userConfigPath))
                    return false;
                backupCreated = true;
                
                var userConfig = LoadConfiguration(userConfigPath);
                var optimizedConfig = LoadConfiguration(optimizedProfilePath);
                
                // The merge also refreshes the optimizable groups used by a later selective
                // restore.
                var mergedConfig = MergeConfigurations(userConfig, optimizedConfig);
                
                if (!SaveConfiguration(mergedConfig, userConfigPath))
                    throw new IOException($"Could not write {userConfigPath}");
                return true;
            }
            catch (Exception)
            {
                // Restore from this run's backup on failure using base class method
                if (backupCreated)
                    RestoreBackup(game.ConfigFilePath, false);
                // The rollback is a full copy and not a selective restore, and when it succeeds it
                // also deletes the backup it used.
                return false;
            }
        }

        private CyberpunkConfiguration LoadConfiguration(string filePath)
        {
            var json = File.ReadAllText(filePath);
            var config = Newtonsoft.Json.JsonConvert.DeserializeObject<CyberpunkConfiguration>(json);
            // A file containing the JSON literal null is treated as an empty configuration and not
            // as an error.
            return config ?? new CyberpunkConfiguration();
        }

        private CyberpunkConfiguration MergeConfigurations(CyberpunkConfiguration userConfig, CyberpunkConfiguration optimizedConfig)
        {
            // This must run before the loop, because IsOptimizableGroup reads the set that this
            // call rebuilds.
            DetermineOptimizableGroups(userConfig, optimizedConfig);
            // The user configuration is copied first, so the loaded object stays untouched while
            // the groups in the copy are edited in place.
            var mergedConfig = DeepCopy(userConfig);
            
            // Create dictionaries for faster lookup
            var userGroupsDict = mergedConfig.Data.ToDictionary(g => g.GroupName, g => g);
            
            foreach (var optimizedGroup in optimizedConfig.Data)
            {
                if (IsOptimizableGroup(optimizedGroup.GroupName))
                {
                    if (userGroupsDict.ContainsKey(optimizedGroup.GroupName))
                    {
                        UpdateGroupSettings(userGroupsDict[optimizedGroup.GroupName], optimizedGroup);
                    }
                    else
                    {
                        // A group missing from the user file is added whole, as a copy so the
                        // result does not share objects with the profile.
                        mergedConfig.Data.Add(DeepCopy(optimizedGroup));
                    }
                }
            }
            
            return mergedConfig;
        }

        /// <summary>
        /// Only options already in the user group are overwritten, and options found only in the
        /// profile are never added.
        /// </summary>
        private void UpdateGroupSettings(CyberpunkConfigGroup userGroup, CyberpunkConfigGroup optimizedGroup)
        {
            var optimizedOptionsDict = optimizedGroup.Options.ToDictionary(o => o.Name, o => o);
            
            foreach (var userOption in userGroup.Options)
            {
                if (optimizedOptionsDict.ContainsKey(userOption.Name))
                {
                    var optimizedOption = optimizedOptionsDict[userOption.Name];
                    // The value is always replaced, but the index is replaced only when both sides
                    // have one, so no index is added to an option that had none.
                    userOption.Value = optimizedOption.Value;
                    if (userOption.Index.HasValue && optimizedOption.Index.HasValue)
                    {
                        userOption.Index = optimizedOption.Index;
                    }
                }
            }
        }

        /// <summary>
        /// Any write failure gives false rather than an exception, and OptimizeGameConfig then
        /// rolls back to its backup.
        /// </summary>
        private bool SaveConfiguration(CyberpunkConfiguration config, string filePath)
        {
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    // Omit null values
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                    // Use Indented formatting for better readability
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };
                
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(config, settings);
                // The file is overwritten in place, so a failure partway through the write can
                // leave it truncated.
                File.WriteAllText(filePath, json);
                return true;
            }
            catch
            {
                // Failed to save configuration
                return false;
            }
        }

        public override GameProfileFormat GetSupportedFormat() => GameProfileFormat.Json;
        
        /// <summary>
        /// Validates if a configuration file is valid for Cyberpunk 2077
        /// </summary>
        public override bool ValidateConfiguration(string configPath)
        {
            // Any read or parse error makes the configuration invalid instead of throwing.
            try
            {
                // Resolve environment variables in the path
                var resolvedPath = ResolveConfigPath(configPath);
                
                if (!File.Exists(resolvedPath))
                    return false;
                
                var config = LoadConfiguration(resolvedPath);
                
                // Basic validation - check if the config has data
                return config.Data?.Count > 0;
            }
            catch
            {
                // Failed to validate configuration
                return false;
            }
        }
        
        /// <summary>
        /// Restores the original configuration from backup using selective restore.
        /// Only restores settings from optimizable groups, preserving user settings in other groups.
        /// </summary>
        public override bool RestoreOriginalConfig(Game game)
        {
            // Use selective restore to preserve user's game settings in non-optimizable groups
            return RestoreBackup(game.ConfigFilePath, selectiveRestore: true);
        }
        
        /// <summary>
        /// Implements the abstract SelectiveRestoreFromBackup method for Cyberpunk 2077.
        /// Uses the MergeConfigurations method which only copies groups defined in OptimizableGroups.
        /// </summary>
        protected override bool SelectiveRestoreFromBackup(string currentConfigPath, string backupConfigPath)
        {
            // The roles are swapped relative to optimizing: the current file is the base and the
            // backup supplies the groups, so only tracked settings in groups where the two differ
            // go back to their backed-up values.
            try
            {
                var currentConfig = LoadConfiguration(currentConfigPath);
                var backupConfig = LoadConfiguration(backupConfigPath);
                // Only the settings the metadata tracks come back, so later edits to others stay.
                backupConfig.Data.ForEach(g => g.Options.RemoveAll(o => !m_optimizedSettings.ContainsKey(o.Name)));
                // A group the original lacks and that holds only tracked settings was added by the optimize.
                currentConfig.Data.RemoveAll(g => backupConfig.Data.All(b => b.GroupName != g.GroupName) &&
                                                  g.Options.All(o => m_optimizedSettings.ContainsKey(o.Name)));
                
                // Use MergeConfigurations which only copies OptimizableGroups from backup
                var mergedConfig = MergeConfigurations(currentConfig, backupConfig);
                // The result goes to the current path, and on success the caller deletes all
                // backups.
                return SaveConfiguration(mergedConfig, currentConfigPath);
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Gets the optimized settings for this game
        /// </summary>
        public GameOptimizedSettings GetOptimizedSettings()
        {
            return m_optimizedSettings;
        }
        
        /// <summary>
        /// Refreshes the optimized settings by re-reading from the game configuration file
        /// Re-populates all optimized settings from scratch
        /// </summary>
        public GameOptimizedSettings RefreshOptimizedSettingsFromFile()
        {
            // Returns the cached collection in every case, including on failure, so callers always
            // get a usable object.
            try
            {
                // Get Cyberpunk 2077 configuration
                var gameConfig = GamesConfig.Manager.GetGameConfig("Cyberpunk 2077");
                if (gameConfig == null || string.IsNullOrEmpty(gameConfig.ConfigFilePath))
                    return m_optimizedSettings;
                
                var userConfigPath = ResolveConfigPath(gameConfig.ConfigFilePath);
                
                // Check if config file exists
                var configExists = File.Exists(userConfigPath);
                // The flag is set before the early return, so the UI can show that the file is
                // missing.
                m_optimizedSettings.ConfigFileExists = configExists;
                
                if (!configExists)
                    return m_optimizedSettings;
                    
                var userConfig = LoadConfiguration(userConfigPath);
                
                // Refresh current values from user config
                RefreshCurrentValuesFromConfig(userConfig);
                
                return m_optimizedSettings;
            }
            catch
            {
                // Failed to refresh optimized settings from file
                return m_optimizedSettings;
            }
        }
        
        /// <summary>
        /// Refreshes only the current values from the user config, preserving parsed descriptions and optimized values
        /// </summary>
        private void RefreshCurrentValuesFromConfig(CyberpunkConfiguration currentUserConfig)
        {
            try
            {
                // Get the game configuration to find the optimized profile path
                var gameConfig = GamesConfig.Manager.GetGameConfig("Cyberpunk 2077");
                if (gameConfig == null || string.IsNullOrEmpty(gameConfig.OptimizedProfile))
                    return;
                
                var optimizedProfilePath = Path.Combine(GetProfilesDirectory(), gameConfig.OptimizedProfile);
                
                // Create dictionary of current user config options by setting name
                var userOptionsByName = new Dictionary<string, object?>();
                // Option names are flattened across groups, so when a name appears in several
                // groups, the last one read wins.
                foreach (var group in currentUserConfig.Data)
                {
                    foreach (var option in group.Options)
                    {
                        if (!string.IsNullOrEmpty(option.Name))
                        {
                            userOptionsByName[option.Name] = option.Value;
                        }
                    }
                }
                
                // Load optimized configuration and create lookup dictionary
                var optimizedOptionsByName = new Dictionary<string, object?>();
                if (File.Exists(optimizedProfilePath))
                {
                    var optimizedConfig = LoadConfiguration(optimizedProfilePath);
                    foreach (var group in optimizedConfig.Data)
                    {
                        foreach (var option in group.Options)
                        {
                            if (!string.IsNullOrEmpty(option.Name))
                            {
                                optimizedOptionsByName[option.Name] = option.Value;
                            }
                        }
                    }
                }
                
                // Update existing optimized settings with current user values and reference optimized values (only for optimizable settings)
                var optimizableSettingNames = m_optimizedSettings.Keys.ToList();
                // Only settings that the metadata defines are updated, and names found only in the
                // config files are ignored.
                foreach (var settingName in optimizableSettingNames)
                {
                    if (userOptionsByName.ContainsKey(settingName))
                    {
                        // A null value shows as an empty string here, while the population path
                        // shows it as GameDefaultValue.
                        var userValue = userOptionsByName[settingName]?.ToString() ?? string.Empty;
                        m_optimizedSettings[settingName].CurrentValue = userValue;
                    }
                    else
                    {
                        // Option doesn't exist in config file - set to Default
                        m_optimizedSettings[settingName].CurrentValue = GameDefaultValue;
                    }
                    
                    // Update optimized value from optimized config file as well (only for optimizable settings)
                    if (optimizedOptionsByName.ContainsKey(settingName))
                    {
                        var optimizedValue = optimizedOptionsByName[settingName]?.ToString() ?? string.Empty;
                        m_optimizedSettings[settingName].OptimizedValue = optimizedValue;
                    }
                }
            }
            catch
            {
                // If we fail to refresh values, at least update current values while preserving everything else
                var userOptionsByName = new Dictionary<string, object?>();
                foreach (var group in currentUserConfig.Data)
                {
                    foreach (var option in group.Options)
                    {
                        if (!string.IsNullOrEmpty(option.Name))
                        {
                            userOptionsByName[option.Name] = option.Value;
                        }
                    }
                }
                
                var optimizableSettingNames = m_optimizedSettings.Keys.ToList();
                foreach (var settingName in optimizableSettingNames)
                {
                    if (userOptionsByName.ContainsKey(settingName))
                    {
                        var userValue = userOptionsByName[settingName]?.ToString() ?? string.Empty;
                        m_optimizedSettings[settingName].CurrentValue = userValue;
                    }
                    else
                    {
                        // Option doesn't exist in config file - set to Default
                        m_optimizedSettings[settingName].CurrentValue = GameDefaultValue;
                    }
                }
            }
        }
        
        /// <summary>
        /// Every failure, including a missing profile, leaves the metadata values as they are
        /// without reporting it.
        /// </summary>
        private void PopulateOptimizedSettingsFromGame(Game game)
        {
            try
            {
                var userConfigPath = ResolveConfigPath(game.ConfigFilePath);
                var optimizedProfilePath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);
                
                // Check if user config file exists
                if (!File.Exists(userConfigPath))
                {
                    m_optimizedSettings.ConfigFileExists = false;
                    return;
                }
                
                if (!File.Exists(optimizedProfilePath))
                {
                    return;
                }
                var userConfig = LoadConfiguration(userConfigPath);
                var optimizedConfig = LoadConfiguration(optimizedProfilePath);
                // The groups must be computed before population, because population reads the
                // optimizable set.
                DetermineOptimizableGroups(userConfig, optimizedConfig);
                PopulateOptimizableSettings(userConfig, optimizedConfig);
            }
            catch
            {
                // Silently fail if game config is not available
            }
        }
        
        /// <summary>
        /// Populates optimized settings by comparing all groups and options from user config against optimized configuration
        /// </summary>
        private void PopulateOptimizableSettings(CyberpunkConfiguration userConfig, CyberpunkConfiguration optimizedConfig)
        {
            var userGroupsDict = userConfig.Data.ToDictionary(g => g.GroupName, g => g);
            
            foreach (var optimizedGroup in optimizedConfig.Data)
            {
                // Groups that already match are reported too, and groups that are missing from the
                // user file are skipped here, even though they count as optimizable.
                if (userGroupsDict.ContainsKey(optimizedGroup.GroupName))
                {
                    PopulateGroupSettings(userGroupsDict[optimizedGroup.GroupName], optimizedGroup);
                }
            }
        }
        
        /// <summary>
        /// Populates optimized settings for a specific group by comparing group options
        /// </summary>
        private void PopulateGroupSettings(CyberpunkConfigGroup userGroup, CyberpunkConfigGroup optimizedGroup)
        {
            var optimizedOptionsDict = optimizedGroup.Options.ToDictionary(o => o.Name, o => o);
            
            foreach (var userOption in userGroup.Options)
            {
                if (optimizedOptionsDict.ContainsKey(userOption.Name))
                {
                    var optimizedOption = optimizedOptionsDict[userOption.Name];
                    // A null value shows as GameDefaultValue.
                    var currentValue = userOption.Value?.ToString() ?? GameDefaultValue;
                    var optimizedValue = optimizedOption.Value?.ToString() ?? GameDefaultValue;
                    
                    // Update the metadata with actual user values and optimized values using centralized method
                    SettingsMetadataParser.UpdateSettingValues(m_optimizedSettings, userOption.Name, currentValue, optimizedValue);
                }
            }
        }
        
        /// <summary>
        /// A deep copy made through a JSON round trip, so object-typed values come back as
        /// Newtonsoft's own types and null properties are dropped.
        /// </summary>
        private T DeepCopy<T>(T obj)
        {
            var settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                // Omit null values
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            };
            
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(obj, settings);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json, settings)!;
        }
        
    }
}
