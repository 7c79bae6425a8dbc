/*
 * Keeps the universal graphics settings and the selected game's settings in step with the
 * combo-box collections the UI binds to and with the saved user preference. All wiring happens in
 * constructor event handlers: core initialization loads the standard profile, usage tips and saved
 * universal values; view events edit and persist universal values; controller events rebuild the
 * game collection. Copies of the last loaded or saved values let the two Changed methods detect
 * unsaved edits. Until the core Initialized event fires, the profile-based dictionaries are empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace SnapdragonControl
{
    /// <summary>
    /// Model class for managing Adreno GPU settings and profiles
    /// </summary>
    public class GPUSettingsModel
    {
        /// <summary>
        /// Maps each setting name to its option list; the first option is the profile default and
        /// the whole list becomes the combo items.
        /// </summary>
        private IDictionary<string, IList<string>> m_standardProfile = new Dictionary<string, IList<string>>();
        private IDictionary<string, string> m_settingsUsageTips = new Dictionary<string, string>();
        /// <summary>
        /// Filled during core initialization, mapping every standard-profile key to
        /// UNIVERSAL_SETTING, the default a game setting takes.
        /// </summary>
        private readonly Dictionary<string, string> m_defaultSettings = new Dictionary<string, string>();
        private Dictionary<string, string> m_universalSettings = new Dictionary<string, string>();
        private Dictionary<string, string> m_savedGameSettings = new Dictionary<string, string>();
        /// <summary>
        /// Copy of the universal values as last loaded or saved; null before core initialization,
        /// which UniversalSettingsChanged reports as changed.
        /// </summary>
        private Dictionary<string, string> m_savedUniversalSettings;

        public IReadOnlyDictionary<string, string> UniversalSettings => m_universalSettings;

        public ObservableCollection<object> UniversalSettingsCollection { get; } = new ObservableCollection<object>();

        public ObservableCollection<object> CurrentGameSettingsCollection { get; } = new ObservableCollection<object>();

        public GPUSettingsModel(bool initializeUI = true)
        {
            Events.Core.Initialized += (sender, args) =>
            {
                m_standardProfile = CoreBackendWrapper.CoreBackend.GetStandardProfile();
                foreach (var kvp in m_standardProfile)
                {
                    // Seeds each setting with its first option before saved values are applied, so
                    // keys absent from the saved JSON keep the profile default.
                    m_universalSettings[kvp.Key] = kvp.Value.First();
                    m_defaultSettings[kvp.Key] = Strings.UNIVERSAL_SETTING;
                }

                m_settingsUsageTips = CoreBackendWrapper.CoreBackend.GetSettingsUsageTips();

                string savedSettings = Models.Manager.PreferencesModel.RetrieveSetting(UserPreferenceModel.UserPreference.UniversalGraphicsSettings);
                if (!string.IsNullOrEmpty(savedSettings))
                {
                    try
                    {
                        // Saved values overwrite the seeded ones and may add keys outside the
                        // profile; any exception, including malformed JSON, is logged and keeps
                        // whatever was applied so far.
                        var universalGraphicsSettings = JsonConvert.DeserializeObject<Dictionary<string, string>>(savedSettings);
                        foreach (var kvpSetting in universalGraphicsSettings)
                        {
                            m_universalSettings[kvpSetting.Key] = kvpSetting.Value;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Get.Error("Error reading saved global graphics settings: " + e.Message);
                    }
                }

                if (initializeUI)
                {
                    UpdateSettingsCollection(m_universalSettings, UniversalSettingsCollection, true);
                }
                // Taken after loading so freshly loaded values are not counted as unsaved changes.
                m_savedUniversalSettings = m_universalSettings.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            };

            Events.Controller.InvalidateSettings += (sender, args) =>
            {
                if (args.Clear)
                {
                    UpdateSettingsCollection(Models.Manager.GameModel.SelectedGame.Settings, CurrentGameSettingsCollection, false);
                }

                if (Models.Manager.GameModel.SelectedGame != null)
                {
                    // Copy used by SelectedGameSettingsChanged to compare against later edits of
                    // the game's settings.
                    m_savedGameSettings = Models.Manager.GameModel.SelectedGame.Settings.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                }
            };

            Events.Controller.UpdateSettings += (sender, args) =>
            {
                UpdateSettingsCollection(Models.Manager.GameModel.SelectedGame.Settings, CurrentGameSettingsCollection, false);
            };

            Events.View.SettingChanged += (sender, args) =>
            {
                // Only universal-type changes are stored here; game-type changes are ignored by
                // this handler.
                if (args.Type == ComboSetting.SettingType.UniversalSetting)
                {
                    var value = args.Value;
                    // A bare frame rate such as "60" is stored as "60 fps", the form
                    // UpdateSettingsCollection recognises as a custom frame rate.
                    if (args.Name == Strings.FRAME_RATE_CAP && args.Value != Strings.APPLICATION_DEFAULT && !args.Value.Contains("fps", StringComparison.OrdinalIgnoreCase))
                    {
                        value += " fps";
                    }
                    m_universalSettings[args.Name] = value;
                }
            };

            Events.View.LeavePage += (sender, args) =>
            {
                if (args.PageType == typeof(UniversalSettingsPage))
                {
                    SaveUniversalSettings();
                }
            };

            Events.View.WindowClosed += (sender, args) =>
            {
                SaveUniversalSettings();
            };
        }

        /// <summary>
        /// Except compares key-value pairs, so this is true when any saved pair is missing or
        /// altered in the current settings; keys only added to the current settings are not
        /// detected.
        /// </summary>
        public bool SelectedGameSettingsChanged() => m_savedGameSettings.Except(Models.Manager.GameModel.SelectedGame.Settings).Any();

        public bool UniversalSettingsChanged()
        {
            if (m_savedUniversalSettings == null)
            {
                return true;
            }
            // Same pair comparison as for game settings: a changed value or a removed key counts,
            // a key present only in the current settings does not.
            return m_savedUniversalSettings.Except(m_universalSettings).Any();
        }

        public Dictionary<string, string> GetDefaultSettings()
        {
            // Returns a copy so callers cannot alter the stored defaults.
            return m_defaultSettings.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        public Dictionary<string, string> GetStandardProfileSettings()
        {
            // Picks each setting's first option, the same value used to seed and reset the
            // universal settings.
            return m_standardProfile.ToDictionary(kvp => kvp.Key, kvp => kvp.Value[0]);
        }

        /// <summary>
        /// Rebuilds a collection of ComboSetting rows from a settings dictionary, one row per key
        /// found in the standard profile. For game settings, index 0 is a Use Universal entry whose
        /// label shows the current universal value.
        /// </summary>
        private void UpdateSettingsCollection(Dictionary<string, string> sourceSettings, ObservableCollection<object> settingsCollection, bool universalSettings)
        {
            var settingType = universalSettings ? ComboSetting.SettingType.UniversalSetting : ComboSetting.SettingType.GameSetting;

            // Cleared first so the collection holds only rows for this source.
            settingsCollection.Clear();
            foreach (var kvp in sourceSettings)
            {
                if (m_standardProfile.TryGetValue(kvp.Key, out IList<string> standardProfileValues))
                {
                    // Copied so the insertion below does not alter the profile's own list.
                    var values = standardProfileValues.ToList();
                    if (!universalSettings)
                    {
                        // Insert Use Universal option for game settings
                        values.Insert(0, Strings.UNIVERSAL_SETTING);
                    }

                    int current;

                    // Any value beginning with UNIVERSAL_SETTING selects the Use Universal entry;
                    // in a universal list, which has no such entry, this gives -1.
                    if (kvp.Value.StartsWith(Strings.UNIVERSAL_SETTING))
                    {
                        // For Use Universal - just use index 0
                        current = values.IndexOf(Strings.UNIVERSAL_SETTING);
                    }
                    else
                    {
                        // Exact match only; an unknown value gives -1 and the row is skipped
                        // unless the check below keeps it.
                        current = values.IndexOf(kvp.Value);
                    }

                    // Values not in the option list are dropped from the collection, except a
                    // custom "NN fps" frame rate, which the check below turns into a custom row.
                    if (current >= 0 || (kvp.Key == Strings.FRAME_RATE_CAP && kvp.Value.EndsWith("fps", StringComparison.OrdinalIgnoreCase)))
                    {
                        m_settingsUsageTips.TryGetValue(kvp.Key, out string usageTip);
                        if (!universalSettings)
                        {
                            m_universalSettings.TryGetValue(kvp.Key, out var universalValue);
                            // Relabelled only after the IndexOf lookups, which needed the plain
                            // label. Example: universal value "30 fps" gives UNIVERSAL_SETTING + "
                            // (30 fps)"; a missing universal value leaves empty parentheses.
                            values[0] = Strings.UNIVERSAL_SETTING + " (" + universalValue + ")";
                        }

                        // Any frame-rate value ending in "fps" takes this branch, even one that
                        // matches a list item.
                        if (kvp.Key == Strings.FRAME_RATE_CAP && kvp.Value.EndsWith("fps", StringComparison.OrdinalIgnoreCase))
                        {
                            // "45 fps" splits to "45", giving Fps 45 and Current -1 so no list
                            // item is selected; if the number does not parse, no row is added.
                            var fpsString = kvp.Value.Split(' ')[0];
                            if (int.TryParse(fpsString, out int fps))
                            {
                                // Insert custom entry against the universal setting
                                settingsCollection.Add(new ComboSetting
                                {
                                    Title = kvp.Key,
                                    Items = values,
                                    UsageTip = usageTip,
                                    FpsMode = ComboSetting.FpsModeType.Custom,
                                    Fps = fps,
                                    Current = -1,
                                    Type = settingType
                                });
                            }
                        }
                        else
                        {
                            settingsCollection.Add(new ComboSetting
                            {
                                Title = kvp.Key,
                                Items = values,
                                UsageTip = usageTip,
                                Current = current,
                                Type = settingType
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the values differ from the last saved copy: persists the whole dictionary
        /// as JSON, passes it to GameModel, rebuilds the game rows so the Use Universal label shows
        /// the new value, and then refreshes the saved copy.
        /// </summary>
        private void SaveUniversalSettings()
        {
            if (UniversalSettingsChanged())
            {
                string json = JsonConvert.SerializeObject(m_universalSettings);
                Models.Manager.PreferencesModel.RecordSetting(UserPreferenceModel.UserPreference.UniversalGraphicsSettings, json);

                Models.Manager.GameModel.UpdateUniversalSettings(m_universalSettings);
                if (Models.Manager.GameModel.SelectedGame != null)
                {
                    UpdateSettingsCollection(Models.Manager.GameModel.SelectedGame.Settings, CurrentGameSettingsCollection, false);
                }

                m_savedUniversalSettings = m_universalSettings.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            }
        }

        /// <summary>
        /// Resets only the keys in the profile, so saved keys outside the profile remain. The
        /// change is not persisted here; UniversalSettingsChanged then reports it, and the next
        /// page leave or window close saves it.
        /// </summary>
        public void ResetUniversalSettingsToDefault()
        {
            // Reset all universal settings to their standard profile first values
            foreach (var kvp in m_standardProfile)
            {
                m_universalSettings[kvp.Key] = kvp.Value.First();
            }

            // Update the UI collection to reflect the changes
            UpdateSettingsCollection(m_universalSettings, UniversalSettingsCollection, true);
        }
    }
}
