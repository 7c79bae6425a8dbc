using System.Collections.Generic;
using System.Linq;

namespace EvviZa;

// Abstract base for parsers whose user and optimized files share the same
// section key structure (INI, XML, JSON).
public abstract class BaseGameParser : IGameParser
{
    public abstract GameProfileFormat GetSupportedFormat();
    public abstract object LoadConfiguration(string filePath);
    public abstract bool SaveConfiguration(object config, string filePath);
    public abstract bool HasContent(object config);
    public abstract object MergeConfigurations(object userConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings);
    public abstract void DetermineOptimizableGroups(object userConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings);
    public abstract void PopulateOptimizableSettings(object userConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings);
    protected abstract Dictionary<string, string> BuildFlatLookup(object config);

    // Refreshes CurrentValue and OptimizedValue for every known setting from the
    // live config files using flat dictionary lookups.
    public void RefreshCurrentValuesFromConfig(
        object currentUserConfig, object optimizedConfig,
        GameOptimizedSettings optimizedSettings, string gameDefaultValue)
    {
        // Keys missing from the user file show as the default value, because the game is then
        // using its built-in value.
        var currentLookup = BuildFlatLookup(currentUserConfig);
        var optimizedLookup = optimizedConfig != null
            ? BuildFlatLookup(optimizedConfig)
            : new Dictionary<string, string>();

        foreach (string key in optimizedSettings.Keys)
        {
            optimizedSettings[key].CurrentValue =
                currentLookup.TryGetValue(key, out string cur) ? cur : gameDefaultValue;

            // With no profile loaded, OptimizedValue is reset for every key; with a profile, keys
            // the profile lacks keep their earlier value.
            if (optimizedConfig == null)
            {
                // no profile on disk — nothing would be applied, so reset to Game Default
                optimizedSettings[key].OptimizedValue = gameDefaultValue;
            }
            else if (optimizedLookup.TryGetValue(key, out string opt))
            {
                optimizedSettings[key].OptimizedValue = opt;
            }
            // key not in optimized config → leave OptimizedValue unchanged
        }
    }

    // Sets the current and optimized values of each given setting key in one pass.
    protected void PopulateSettingsFromLookups(
        IEnumerable<string> settingKeys,
        Dictionary<string, string> currentLookup,
        Dictionary<string, string> optimizedLookup,
        GameOptimizedSettings optimizedSettings)
    {
        foreach (string key in settingKeys)
        {
            // Unlike the refresh path, a key missing from the optimized lookup here becomes the
            // Game Default value instead of keeping its old value.
            string curVal = currentLookup.TryGetValue(key, out string cur) ? cur : GameHandler.GameDefaultValue;
            string optVal = optimizedLookup.TryGetValue(key, out string opt) ? opt : GameHandler.GameDefaultValue;
            SettingsMetadataParser.UpdateSettingValues(optimizedSettings, key, curVal, optVal);
        }
    }
}
