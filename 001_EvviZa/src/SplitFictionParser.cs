using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvviZa;

namespace EvviZa;

public class SplitFictionConfiguration
{
    /// <summary>
    /// Every top-level JSON property is captured here, so the file round-trips without a fixed
    /// schema.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JToken> Settings { get; set; } = new Dictionary<string, JToken>();
}

public class SplitFictionParser : BaseGameParser
{
    private static readonly GameSettingsLog.TaggedLogger _log = GameSettingsLog.GetLogger(typeof(SplitFictionParser).FullName!);

    // Return the supported format for this parser
    public override GameProfileFormat GetSupportedFormat() => GameProfileFormat.Json;

    // Load and return a parsed configuration object from the user settings file path
    public override object LoadConfiguration(string filePath)
    {
        var json = File.ReadAllText(filePath);
        return JsonConvert.DeserializeObject<SplitFictionConfiguration>(json) ?? new SplitFictionConfiguration();
    }

    // Save configuration object to file; return success
    public override bool SaveConfiguration(object config, string filePath)
    {
        try
        {
            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Include
            };
            var json = JsonConvert.SerializeObject((SplitFictionConfiguration)config, settings);
            File.WriteAllText(filePath, json);
            return true;
        }
        catch (Exception ex)
        {
            _log.Error("SaveConfiguration failed for '{0}': {1}", filePath, ex.Message);
            return false;
        }
    }

    // Check if configuration has any content (settings)
    public override bool HasContent(object config)
    {
        var configRegEx = (SplitFictionConfiguration)config;
        return configRegEx.Settings.Count > 0;
    }

    // Merge user and optimized configurations, returning merged configuration
    public override object MergeConfigurations(object userConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings)
    {
        var userRegEx = (SplitFictionConfiguration)userConfig;
        var optimizedRegEx = (SplitFictionConfiguration)optimizedConfig;
        // The copy leaves the user object untouched, so the loops below can read the original
        // while they edit the result.
        var mergedResult = DeepCopy(userRegEx);

        // Update settings that exist in optimized settings (from JSON)
        foreach (var userSetting in userRegEx.Settings)
        {
            // Only keys listed in optimizedSettings are touched; all other user keys pass through
            // unchanged.
            if (optimizedSettings.ContainsKey(userSetting.Key))
            {
                // Update from optimized or remove if not in optimized
                if (optimizedRegEx.Settings.ContainsKey(userSetting.Key))
                {
                    mergedResult.Settings[userSetting.Key] = optimizedRegEx.Settings[userSetting.Key];
                }
                else
                {
                    // Remove setting that's no longer in optimized config
                    mergedResult.Settings.Remove(userSetting.Key);
                }
            }
        }

        // Add any missing settings from optimized to user profile
        foreach (var settingName in optimizedSettings.Keys)
        {
            // Adds only tracked keys that exist in the optimized profile, so an untracked
            // optimized key is never introduced.
            if (!userRegEx.Settings.ContainsKey(settingName) &&
                optimizedRegEx.Settings.ContainsKey(settingName))
            {
                mergedResult.Settings[settingName] = optimizedRegEx.Settings[settingName];
            }
        }

        return mergedResult;
    }

    // No custom properties like DRS groups
    public override void DetermineOptimizableGroups(object userConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings)
    {
        // No custom groups to determine
    }

    // Populate optimizable settings with values from user and optimized configs
    public override void PopulateOptimizableSettings(object userConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings)
    {
        var userLookup = BuildFlatLookup(userConfig);
        var optimizedLookup = BuildFlatLookup(optimizedConfig);
        PopulateSettingsFromLookups(optimizedSettings.Keys.ToList(), userLookup, optimizedLookup, optimizedSettings);
    }

    protected override Dictionary<string, string> BuildFlatLookup(object config)
    {
        var rootReGex = (SplitFictionConfiguration)config;
        var dict = new Dictionary<string, string>();
        foreach (var setting in rootReGex.Settings)
            dict[setting.Key] = setting.Value?.ToString() ?? "";
        return dict;
    }

    private SplitFictionConfiguration DeepCopy(SplitFictionConfiguration config)
    {
        var jsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include,
        };

        var json = JsonConvert.SerializeObject(config, jsonSettings);
        return JsonConvert.DeserializeObject<SplitFictionConfiguration>(json, jsonSettings)!;
    }
}
