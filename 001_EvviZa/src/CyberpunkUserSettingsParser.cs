/*
 * Reads and writes a JSON settings file made of named groups of options, and merges an optimized
 * profile into the user's. DetermineOptimizableGroupsCore fills the shared m_optimizableGroups set
 * with groups that are missing from the user file or differ from it in a value or index.
 * MergeConfigurations and PopulateOptimizableSettings both read that set, but only the merge
 * refills it itself, so PopulateOptimizableSettings needs DetermineOptimizableGroups to run first
 * on the same pair of configs. The merge works on a JSON round-trip copy of the user config, so
 * the user object passed in is left unchanged.
 */
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvviZa;

public class CyberpunkUserSettingsParser : BaseGameParser
{
    private static readonly GameSettingsLog.TaggedLogger _log = GameSettingsLog.GetLogger(typeof(CyberpunkUserSettingsParser).FullName!);
    public override GameProfileFormat GetSupportedFormat() => GameProfileFormat.Json;

    public override object LoadConfiguration(string filePath)
    {
        var json = File.ReadAllText(filePath);
        // Deserializing to null, such as a file holding only null, yields an empty configuration;
        // read and parse errors are not caught here.
        return JsonConvert.DeserializeObject<CyberpunkConfiguration>(json) ?? new CyberpunkConfiguration();
    }

    public override bool SaveConfiguration(object config, string filePath)
    {
        try
        {
            var settings = new JsonSerializerSettings {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.Indented
            };
            // The cast sits inside the try, so a config of the wrong type is logged and returns
            // false like a write failure; null properties are left out of the written file.
            var json = JsonConvert.SerializeObject((CyberpunkConfiguration)config, settings);
            File.WriteAllText(filePath, json);
            return true;
        }
        catch (Exception ex)
        {
            _log.Error("SaveConfiguration failed for '{0}': {1}", filePath, ex.Message);
            return false;
        }
    }

    public override bool HasContent(object config)
    {
        var cyberpunkConfig = (CyberpunkConfiguration)config;
        // A null Data list gives null > 0, which is false.
        return cyberpunkConfig.Data?.Count > 0;
    }

    public override object MergeConfigurations(object userConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings)
    {
        var userCyberpunkConfig = (CyberpunkConfiguration)userConfig;
        var optimizedCyberpunkConfig = (CyberpunkConfiguration)optimizedConfig;

        DetermineOptimizableGroupsCore(userCyberpunkConfig, optimizedCyberpunkConfig);

        var result = DeepCopy(userCyberpunkConfig);
        // ToDictionary throws if two groups share a name; the lookup holds the copied groups, so
        // updates through it land in result.
        var userGroupLookup = result.Data.ToDictionary(g => g.GroupName, g => g);

        foreach (CyberpunkConfigGroup optimizedGroup in optimizedCyberpunkConfig.Data)
        {
            if (!m_optimizableGroups.Contains(optimizedGroup.GroupName))
                continue;

            if (userGroupLookup.ContainsKey(optimizedGroup.GroupName))
            {
                // Matching option values are overwritten in place on the copied user group.
                UpdateGroupSettings(userGroupLookup[optimizedGroup.GroupName], optimizedGroup);
            }
            else
            {
                // Groups absent from the user file are copied whole, so result shares no objects
                // with the optimized config.
                result.Data.Add(DeepCopy(optimizedGroup));
            }
        }

        var optimizedGroupNames = new HashSet<string>(optimizedCyberpunkConfig.Data.Select(g => g.GroupName));
        var trackedSettingNames = new HashSet<string>(optimizedSettings.Keys);

        // Drops groups the optimized profile lacks when they still hold any tracked setting; for
        // example, a user group "X" with option "A", where "A" is a key of optimizedSettings, is
        // removed, while groups with no tracked option are kept.
        result.Data.RemoveAll(g =>
            !optimizedGroupNames.Contains(g.GroupName) &&
            g.Options.Any(o =>
                !string.IsNullOrEmpty(o.Name) &&
                trackedSettingNames.Contains(o.Name)));

        return result;
    }

    public override void DetermineOptimizableGroups(object userConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings)
    {
        DetermineOptimizableGroupsCore((CyberpunkConfiguration)userConfig, (CyberpunkConfiguration)optimizedConfig);
    }

    public override void PopulateOptimizableSettings(object userConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings)
    {
        var userCyberpunkConfig = (CyberpunkConfiguration)userConfig;
        var optimizedCyberpunkConfig = (CyberpunkConfiguration)optimizedConfig;

        // Create lookup for user settings by group name
        var userGroupLookup = userCyberpunkConfig.Data.ToDictionary(g => g.GroupName, g => g);

        // Find optimizable groups (no null checks - we know the format)
        foreach (var optimizedGroup in optimizedCyberpunkConfig.Data)
        {
            // Uses the set left by the last DetermineOptimizableGroups call; it is not recomputed
            // here.
            if (m_optimizableGroups.Contains(optimizedGroup.GroupName))
            {
                if (userGroupLookup.ContainsKey(optimizedGroup.GroupName))
                {
                    var userGroup = userGroupLookup[optimizedGroup.GroupName];
                    PopulateGroupSettings(userGroup, optimizedGroup, optimizedSettings);
                }
                else
                {
                    // New group that doesn't exist in user profile
                    PopulateNewGroupSettings(optimizedGroup, optimizedSettings);
                }
            }
        }
    }

    protected override Dictionary<string, string> BuildFlatLookup(object config)
    {
        var cyberpunkConfig = (CyberpunkConfiguration)config;
        var dict = new Dictionary<string, string>();
        foreach (var group in cyberpunkConfig.Data)
            foreach (var option in group.Options)
                if (!string.IsNullOrEmpty(option.Name))
                    dict[option.Name] = option.Value?.ToString() ?? "";
        return dict;
    }

    // Core logic methods (not BaseGameParser overrides)
    private void DetermineOptimizableGroupsCore(CyberpunkConfiguration userConfig, CyberpunkConfiguration optimizedConfig) 
    {
        // Cleared first so groups from a previous pair of configs do not carry over.
        m_optimizableGroups.Clear();
        
        var userGroupLookup = userConfig.Data.ToDictionary(g => g.GroupName, g => g);
        
        foreach (var optimizedGroup in optimizedConfig.Data)
        {
            if (userGroupLookup.ContainsKey(optimizedGroup.GroupName))
            {
                // Group exists in user profile - check for differences
                if (HasGroupDifferences(userGroupLookup[optimizedGroup.GroupName], optimizedGroup))
                {
                    m_optimizableGroups.Add(optimizedGroup.GroupName);
                }
            }
            else
            {
                // Group doesn't exist in user profile - optimize if it has settings
                m_optimizableGroups.Add(optimizedGroup.GroupName);
            }
        }
    }

    private bool HasGroupDifferences(CyberpunkConfigGroup userGroup, CyberpunkConfigGroup optimizedGroup)
    {
        // Duplicate option names in the user group make ToDictionary throw. Options present in
        // only one group are ignored, and the first differing value or index ends the scan.
        var userOptionLookup = userGroup.Options.ToDictionary(o => o.Name, o => o);
        
        foreach (var optimizedOption in optimizedGroup.Options)
        {
            if (userOptionLookup.ContainsKey(optimizedOption.Name))
            {
                var userOption = userOptionLookup[optimizedOption.Name];
                
                // Compare values (handle both numeric and string comparison)
                if (!AreValuesEqual(userOption.Value, optimizedOption.Value))
                    return true;
                    
                // Compare indices if present
                if (optimizedOption.Index.HasValue && userOption.Index.HasValue)
                {
                    // An index difference counts only when both options carry an index; a missing
                    // index on either side is not a difference.
                    if (optimizedOption.Index.Value != userOption.Index.Value)
                        return true;
                }
            }
        }
        
        return false;
    }

    private bool AreValuesEqual(object value1, object value2)
    {
        if (value1 == null && value2 == null) return true;
        if (value1 == null || value2 == null) return false;
        
        // Try numeric comparison first
        if (IsNumeric(value1) && IsNumeric(value2))
        {
            // Numbers of different types compare by value; for example, long 1 and double 1.0 both
            // become 1.0 and match, while a string "1" against a number falls through to Equals
            // below and does not match.
            return Convert.ToDouble(value1).Equals(Convert.ToDouble(value2));
        }
        
        // Fall back to string comparison
        return value1.Equals(value2);
    }

    private bool IsNumeric(object value) =>
        value is sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal;

    /// <summary>
    /// Only options the user group already has are touched: Value is always taken from the
    /// optimized option, and Index only when both sides have one. Options that exist only in the
    /// optimized group are not added.
    /// </summary>
    private void UpdateGroupSettings(CyberpunkConfigGroup userGroup, CyberpunkConfigGroup optimizedGroup)
    {
        var optimizedOptionLookup = optimizedGroup.Options.ToDictionary(o => o.Name, o => o);
        
        foreach (var userOption in userGroup.Options)
        {
            if (optimizedOptionLookup.ContainsKey(userOption.Name))
            {
                var optimizedOption = optimizedOptionLookup[userOption.Name];
                userOption.Value = optimizedOption.Value;
                
                if (userOption.Index.HasValue && optimizedOption.Index.HasValue)
                {
                    userOption.Index = optimizedOption.Index;
                }
            }
        }
    }

    private void PopulateGroupSettings(CyberpunkConfigGroup userGroup, CyberpunkConfigGroup optimizedGroup, GameOptimizedSettings optimizedSettings)
    {
        var optimizedOptionLookup = optimizedGroup.Options.ToDictionary(o => o.Name, o => o);
        
        foreach (var userOption in userGroup.Options)
        {
            if (optimizedOptionLookup.ContainsKey(userOption.Name))
            {
                var optimizedOption = optimizedOptionLookup[userOption.Name];
                // A null value on either side is reported as "Game Default".
                SettingsMetadataParser.UpdateSettingValues(
                    optimizedSettings,
                    userOption.Name,
                    userOption.Value?.ToString() ?? "Game Default",
                    optimizedOption.Value?.ToString() ?? "Game Default"
                );
            }
        }
    }

    private void PopulateNewGroupSettings(CyberpunkConfigGroup optimizedGroup, GameOptimizedSettings optimizedSettings)
    {
        foreach (var option in optimizedGroup.Options)
        {
            // A new group has no user value, so the user side is always "Game Default".
            SettingsMetadataParser.UpdateSettingValues(
                optimizedSettings,
                option.Name,
                "Game Default",
                option.Value?.ToString() ?? "Game Default"
            );
        }
    }

    /// <summary>
    /// Shared by the determine, merge and populate methods; it holds group names only.
    /// </summary>
    private HashSet<string> m_optimizableGroups = new HashSet<string>();

    /// <summary>
    /// The JSON round trip gives a copy with no shared references; null properties are dropped from
    /// the JSON, so on the copy they take whatever value deserialization leaves them with.
    /// </summary>
    private T DeepCopy<T>(T obj)
    {
        var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        var json = JsonConvert.SerializeObject(obj, settings);
        return JsonConvert.DeserializeObject<T>(json, settings)!;
    }
}
