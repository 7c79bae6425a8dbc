using System.Text.Json;
using System.Runtime.CompilerServices;

namespace EvviZa.SupportedGames.Common
{
    /// <summary>
    /// Parses settings_metadata.json files and populates GameOptimizedSettings
    /// </summary>
    public class SettingsMetadataParser
    {
        /// <summary>
        /// Parses a settings_metadata.json file and returns populated GameOptimizedSettings
        /// </summary>
        /// <param name="metadataPath">Path to the settings_metadata.json file</param>
        /// <returns>Populated GameOptimizedSettings instance</returns>
        public static GameOptimizedSettings ParseSettingsMetadata(string metadataPath)
        {
            // Settings with no "current_value" or "optimized_value" start as empty strings; a
            // later refresh from the game's config fills them in.
            var optimizedSettings = new GameOptimizedSettings();

            try
            {
                string jsonContent = File.ReadAllText(metadataPath);
                // Any read or parse failure here, including a missing required property such as
                // "settings", "ui_section", "ui_name" or "description", is rethrown below as
                // InvalidOperationException with the path in the message.
                using var jsonDocument = JsonDocument.Parse(jsonContent);
                var root = jsonDocument.RootElement;

                // Parse optimization details
                if (root.TryGetProperty("optimization_details", out var optimizationDetails))
                {
                    // A non-string "optimization_details" makes GetString throw, so the whole
                    // parse fails rather than skipping the field.
                    optimizedSettings.OptimizationDetails = optimizationDetails.GetString() ?? string.Empty;
                }

                // Parse settings for each configuration group
                var settings = root.GetProperty("settings");
                // Groups only set GroupPath and UiSection; the schemas themselves are keyed by
                // setting name alone.
                foreach (var groupProperty in settings.EnumerateObject())
                {
                    string groupName = groupProperty.Name;
                    var groupData = groupProperty.Value;

                    // Extract UI section for this group
                    string uiSection = groupData.GetProperty("ui_section").GetString() ?? "";

                    // Parse individual settings within this group
                    var groupSettings = groupData.GetProperty("settings");
                    // If two groups hold the same setting name, the later group's entry replaces
                    // the earlier one through the indexer.
                    foreach (var settingProperty in groupSettings.EnumerateObject())
                    {
                        string settingName = settingProperty.Name;
                        var settingData = settingProperty.Value;

                        // Create the setting schema
                        var settingSchema = new GameSettingsSchema
                        {
                            SettingName = settingName,
                            GroupPath = groupName,
                            UiName = settingData.GetProperty("ui_name").GetString() ?? "",
                            UiSection = uiSection,
                            Description = settingData.GetProperty("description").GetString() ?? "",
                            CurrentValue = settingData.TryGetProperty("current_value", out var currentVal) ? 
                                          currentVal.GetString() ?? "" : "",
                            OptimizedValue = settingData.TryGetProperty("optimized_value", out var optimizedVal) ? 
                                            optimizedVal.GetString() ?? "" : "",
                            ValuesUiMap = ExtractValuesUiMap(settingData)
                        };

                        // Store in the configuration using indexer
                        optimizedSettings[settingName] = settingSchema;
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception stays as InnerException so the JSON position of a syntax
                // error is not lost.
                throw new InvalidOperationException($"Failed to parse settings metadata from '{metadataPath}': {ex.Message}", ex);
            }

            return optimizedSettings;
        }

        /// <summary>
        /// Updates current and optimized values for a specific setting
        /// </summary>
        /// <param name="settings">The GameOptimizedSettings to update</param>
        /// <param name="settingName">The setting name</param>
        /// <param name="currentValue">New current value</param>
        /// <param name="optimizedValue">New optimized value</param>
        /// <returns>True if setting was found and updated</returns>
        public static bool UpdateSettingValues(GameOptimizedSettings settings, 
            string settingName, string? currentValue = null, string? optimizedValue = null)
        {
            // Null means leave the field unchanged, so callers can update just one of the two
            // values; an empty string still overwrites.
            if (settings.TryGetValue(settingName, out var schema))
            {
                if (currentValue != null)
                    schema.CurrentValue = currentValue;
                if (optimizedValue != null)
                    schema.OptimizedValue = optimizedValue;
                
                return true;
            }
            // Unknown names are ignored, so profile keys that the metadata does not describe never
            // get added here.
            return false;
        }

        /// <summary>
        /// Extracts values_ui_map from setting data
        /// </summary>
        private static Dictionary<string, string> ExtractValuesUiMap(JsonElement settingData)
        {
            var valuesUiMap = new Dictionary<string, string>();
            
            if (settingData.TryGetProperty("values_ui_map", out var valuesMap))
            {
                foreach (var mapProperty in valuesMap.EnumerateObject())
                {
                    // Non-string entries such as numbers or nested objects are dropped silently
                    // instead of failing the parse.
                    if (mapProperty.Value.ValueKind == JsonValueKind.String)
                    {
                        valuesUiMap[mapProperty.Name] = mapProperty.Value.GetString() ?? "";
                    }
                }
            }
            
            return valuesUiMap;
        }
    }
}
