/*
 * Rewrites a Split Fiction JSON settings file so that only keys listed in the metadata take values
 * from an optimized profile, and reports current and optimized values for those keys. The
 * constructor loads the metadata into m_optimizedSettings, and every merge, refresh and restore
 * uses that dictionary to decide which keys it may touch. Optimizing backs up the user file,
 * merges and writes it back, and restores the backup if a later step throws. Restoring reuses the
 * same merge with the backup as the source, so only metadata keys revert.
 */
using System.Reflection;
using System.Linq;
using EvviZa.SupportedGames.Common;
using Newtonsoft.Json;

namespace EvviZa.SupportedGames.SplitFiction
{
    public class SplitFictionParser : BaseGameProfileParser
    {
        private static readonly string s_metadataPath = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "",
            "OptimizedProfiles", "Split Fiction", "SettingsMetadata.json"
        );

        /// <summary>
        /// With no metadata file this stays empty, so a merge leaves every setting unchanged and no
        /// values are reported.
        /// </summary>
        private GameOptimizedSettings m_optimizedSettings = new();

        /// <summary>
        /// Metadata must load first, because population only updates keys that are already in
        /// m_optimizedSettings.
        /// </summary>
        public SplitFictionParser(Game? game)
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
            // Every metadata key is reported, with no check against the user file.
            return [.. m_optimizedSettings.Keys];
        }

        /// <summary>
        /// Missing files throw before any backup exists, so the catch returns false without
        /// restoring anything.
        /// </summary>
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

                // A failed backup stops here, before anything is written, so the user file is
                // never changed without a backup.
                if (!CreateBackup(userConfigPath)) return false;
                backupCreated = true;

                // Split Fiction uses JSON format
                var userConfig = LoadConfiguration(userConfigPath);
                var optimizedConfig = LoadConfiguration(optimizedConfigPath);

                // Malformed JSON in either file throws from LoadConfiguration, and the catch then
                // restores the backup.
                var mergedConfig = MergeConfigurations(userConfig, optimizedConfig);
                // Turning a false into an exception sends a failed write through the same
                // restoring catch.
                if (!SaveConfiguration(mergedConfig, userConfigPath))
                    throw new IOException($"Could not write {userConfigPath}");
                return true;
            }
            catch (Exception)
            {
                if (backupCreated)
                    RestoreBackup(game.ConfigFilePath, false);
                return false;
            }
        }

        /// <summary>
        /// Read and parse errors propagate to the caller; a document that deserializes to null,
        /// such as the literal null, becomes an empty configuration.
        /// </summary>
        private SplitFictionConfiguration LoadConfiguration(string filePath)
        {
            string jsonContent = File.ReadAllText(filePath);
            return JsonConvert.DeserializeObject<SplitFictionConfiguration>(jsonContent) ?? new SplitFictionConfiguration();
        }

        /// <summary>
        /// Example: user {A:1, B:2, X:9}, metadata {A, B, C}, second config {A:5, C:7} gives {A:5,
        /// X:9, C:7}. A is replaced, B is removed because the second config lacks it, X is not in
        /// the metadata and stays, and C is added.
        /// </summary>
        private SplitFictionConfiguration MergeConfigurations(SplitFictionConfiguration userConfig, SplitFictionConfiguration optimizedConfig)
        {
            // Working on a copy lets the loop read userConfig.Settings while removing keys from
            // mergedConfig, without changing the collection being enumerated.
            var mergedConfig = DeepCopy(userConfig);

            // Only replace settings that are defined in our optimization metadata
            foreach (var userSetting in userConfig.Settings)
            {
                if (m_optimizedSettings.ContainsKey(userSetting.Key))
                {
                    // Replace with optimized value if it exists in optimized config
                    if (optimizedConfig.Settings.ContainsKey(userSetting.Key))
                    {
                        mergedConfig.Settings[userSetting.Key] = optimizedConfig.Settings[userSetting.Key];
                    }
                    else
                    {
                        // Remove setting if it doesn't exist in optimized config (for undo case)
                        mergedConfig.Settings.Remove(userSetting.Key);
                    }
                }
                // DO NOT touch other settings - they remain unchanged
            }

            // Add any missing optimized settings that exist in the optimized config
            // This handles cases where the user's config doesn't have all optimized settings
            foreach (var optimizedKey in m_optimizedSettings.Keys)
            {
                // The first loop already handled keys that are in the user file, so only metadata
                // keys absent there are added.
                if (!userConfig.Settings.ContainsKey(optimizedKey) && optimizedConfig.Settings.ContainsKey(optimizedKey))
                {
                    mergedConfig.Settings[optimizedKey] = optimizedConfig.Settings[optimizedKey];
                }
            }

            return mergedConfig;
        }

        /// <summary>
        /// Nulls are written out rather than dropped, so null-valued settings survive; any
        /// serialization or write error returns false.
        /// </summary>
        private bool SaveConfiguration(SplitFictionConfiguration config, string filePath)
        {
            try
            {
                var settings = new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    NullValueHandling = NullValueHandling.Include
                };

                string jsonContent = JsonConvert.SerializeObject(config, settings);
                File.WriteAllText(filePath, jsonContent);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override GameProfileFormat GetSupportedFormat()
        {
            return GameProfileFormat.Json;
        }

        /// <summary>
        /// True only when the file exists, parses and has at least one setting, so an empty object
        /// or a null document fails; parse errors become false.
        /// </summary>
        public override bool ValidateConfiguration(string configPath)
        {
            try
            {
                string resolvedPath = ResolveConfigPath(configPath);
                if (!File.Exists(resolvedPath))
                    return false;

                var config = LoadConfiguration(resolvedPath);
                return config.Settings.Count > 0;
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
        /// Merges with the current file as the base and the backup as the value source, so metadata
        /// keys revert, metadata keys the backup lacks are removed, and other edits made since
        /// optimizing stay.
        /// </summary>
        protected override bool SelectiveRestoreFromBackup(string currentConfigPath, string backupConfigPath)
        {
            try
            {
                var currentConfig = LoadConfiguration(currentConfigPath);
                var backupConfig = LoadConfiguration(backupConfigPath);

                // Swapping the arguments would instead keep the current metadata values and take
                // every other setting from the backup.
                var selectivelyRestoredConfig = MergeConfigurations(currentConfig, backupConfig);
                return SaveConfiguration(selectivelyRestoredConfig, currentConfigPath);
            }
            catch
            {
                return false;
            }
        }

        // New methods for metadata-based functionality
        public GameOptimizedSettings GetOptimizedSettings()
        {
            // Returns the shared instance, so later refreshes also change what earlier callers
            // hold.
            return m_optimizedSettings;
        }

        /// <summary>
        /// Looks the game up by name on each call instead of using the constructor's Game; every
        /// path returns the same instance, unchanged when no game or config path is stored.
        /// </summary>
        public GameOptimizedSettings RefreshOptimizedSettingsFromFile()
        {
            try
            {
                var game = GamesConfig.Manager.GetGameConfig("Split Fiction");
                if (game == null || string.IsNullOrEmpty(game.ConfigFilePath))
                    return m_optimizedSettings;

                // Resolve placeholders in the stored path
                string resolvedConfigPath = ResolveConfigPath(game.ConfigFilePath);

                bool fileExists = File.Exists(resolvedConfigPath);
                // Set before loading, so the flag is up to date even if reading the file then
                // throws.
                m_optimizedSettings.ConfigFileExists = fileExists;

                if (fileExists)
                {
                    // Reload settings from current config file
                    var currentUserConfig = LoadConfiguration(resolvedConfigPath);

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

        /// <summary>
        /// Overwrites CurrentValue for each metadata key, and OptimizedValue only where the profile
        /// defines the key. Without a stored game or profile name it returns before touching
        /// anything, so current values are not refreshed either.
        /// </summary>
        private void RefreshCurrentValuesFromConfig(SplitFictionConfiguration currentUserConfig)
        {
            try
            {
                // Get the game configuration to find the optimized profile path
                var game = GamesConfig.Manager.GetGameConfig("Split Fiction");
                if (game == null || string.IsNullOrEmpty(game.OptimizedProfile))
                    return;

                string optimizedConfigPath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);
                SplitFictionConfiguration? optimizedConfig = null;

                if (File.Exists(optimizedConfigPath))
                {
                    optimizedConfig = LoadConfiguration(optimizedConfigPath);
                }

                foreach (var variable in m_optimizedSettings.Keys.ToList())
                {
                    // Update current value from user's config
                    if (currentUserConfig.Settings.ContainsKey(variable))
                    {
                        // A key that is present with a null value gives a null CurrentValue; only
                        // an absent key gets GameDefaultValue.
                        string? currentValue = currentUserConfig.Settings[variable]?.ToString();
                        m_optimizedSettings[variable].CurrentValue = currentValue;
                    }
                    else
                    {
                        // Setting doesn't exist in user's config - use the default game value
                        m_optimizedSettings[variable].CurrentValue = GameDefaultValue;
                    }

                    // Update optimized value from the optimized profile (not from metadata file)
                    if (optimizedConfig != null && optimizedConfig.Settings.ContainsKey(variable))
                    {
                        string? optimizedValue = optimizedConfig.Settings[variable]?.ToString();
                        // Keys missing from the profile keep their previous OptimizedValue.
                        m_optimizedSettings[variable].OptimizedValue = optimizedValue;
                    }
                }
            }
            catch
            {
                // If there's any error, update just the current values from user's config
                foreach (var variable in m_optimizedSettings.Keys.ToList())
                {
                    // Reached when the profile lookup or load fails, so a malformed profile still
                    // leaves current values updated; values set before the failure are simply set
                    // again.
                    if (currentUserConfig.Settings.ContainsKey(variable))
                    {
                        string? currentValue = currentUserConfig.Settings[variable]?.ToString();
                        m_optimizedSettings[variable].CurrentValue = currentValue;
                    }
                    else
                    {
                        // Setting doesn't exist in user's config - use the default game value
                        m_optimizedSettings[variable].CurrentValue = GameDefaultValue;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the refresh path, a null or absent value on either side falls back to
        /// GameDefaultValue. Any failure leaves the metadata as it was loaded.
        /// </summary>
        private void PopulateOptimizedSettingsFromGame(Game game)
        {
            try
            {
                // Resolve placeholders in the stored path
                string resolvedConfigPath = ResolveConfigPath(game.ConfigFilePath);
                string optimizedProfilePath = Path.Combine(GetProfilesDirectory(), game.OptimizedProfile);

                // Only a missing user file is flagged; a missing profile returns without touching
                // ConfigFileExists.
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

                var optimizedConfig = LoadConfiguration(optimizedProfilePath);
                var userConfig = LoadConfiguration(resolvedConfigPath);

                foreach (var variable in m_optimizedSettings.Keys)
                {
                    string? currentValue = null;
                    string? optimizedValue = null;

                    if (userConfig != null && userConfig.Settings.ContainsKey(variable))
                    {
                        currentValue = userConfig.Settings[variable]?.ToString();
                    }

                    if (optimizedConfig.Settings.ContainsKey(variable))
                    {
                        optimizedValue = optimizedConfig.Settings[variable]?.ToString();
                    }

                    // Example: for a key absent from the user file and set to 3 in the profile,
                    // this receives GameDefaultValue as current and "3" as optimized.
                    SettingsMetadataParser.UpdateSettingValues(m_optimizedSettings, variable,
                        currentValue ?? GameDefaultValue, optimizedValue ?? GameDefaultValue);
                }
            }
            catch
            {
                // If there's any error reading the source optimized config, just return the metadata without current values
            }
        }

        // Deep copy via a JSON round-trip
        private SplitFictionConfiguration DeepCopy(SplitFictionConfiguration config)
        {
            // A JSON round trip gives a copy that shares no dictionaries with the source, and
            // including nulls keeps null-valued settings in the copy.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Include
            };
            var serialized = JsonConvert.SerializeObject(config, settings);
            return JsonConvert.DeserializeObject<SplitFictionConfiguration>(serialized, settings) ?? new SplitFictionConfiguration();
        }
    }
}
