/*
 * Keeps a bindable view of the panel's display settings, filled in after the backend raises its
 * display-info-ready UI event. The load runs on the main thread queue: it reads the backend's
 * string dictionary, parses panel type, versions and per-feature levels, then raises the
 * display-settings-init-complete event. Writable level and toggle properties raise change
 * notifications and push each new value to the backend through SetDisplayConfiguration. Loading
 * writes the backing fields directly, so loaded values are not sent back. Level 0xffffffff marks
 * dynamic mode, and adaptive contrast levels are kept one below the backend's scale because raw
 * level 1 is its visibility mode.
 */
using CoreInterface;
using Microsoft.UI.Dispatching;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SnapdragonControl
{
    public class DisplaySettingsModel : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Stays Unknown until a PanelType of OLED or LCD is loaded, and Unknown makes the load
        /// mark the display unsupported.
        /// </summary>
        private DisplayType m_displayType = DisplayType.Unknown;
        /// <summary>
        /// Zero until a parsable driver version is loaded; a zero driver version makes the display
        /// unsupported.
        /// </summary>
        private uint m_driverVersion = 0;
        /// <summary>
        /// Packs the major version in the high 16 bits and the minor version in the low 16 bits, as
        /// decoded during the load.
        /// </summary>
        private uint m_qdcmVersion = 0;

        private bool m_isEdgeDimmingSupported;
        private bool m_isAdaptiveContrastSupported;
        private bool m_isPowerEfficientColorSupported;
        private bool m_isContentAdaptiveBacklightSupported;
        private bool m_isAdaptiveContrastVisibilitySupported;

        /// <summary>
        /// The default of 3 survives only if the backend reports the feature but its level value
        /// does not parse; 0xffffffff in any of these level fields means dynamic mode.
        /// </summary>
        private uint m_edgeDimmingCurrentLevel = 0x03;
        private uint m_edgeDimmingMaxLevel;
        private uint m_adaptiveContrastCurrentLevel = 0x03;
        private uint m_adaptiveContrastMaxLevel;
        private uint m_powerEfficientColorCurrentLevel = 0x03;
        private uint m_powerEfficientColorMaxLevel;
        /// <summary>
        /// Defaults to on, matching the default of 1 used when the backend's value does not parse.
        /// </summary>
        private bool m_lcdContentAdaptiveBacklight = true;
        private bool m_adaptiveContrastVisibility = false;

        public DisplaySettingsModel()
        {
            // The handler only queues work: the load and the completion event run through the main
            // thread queue, so property notifications are raised on that thread. If TryEnqueue
            // returns false, nothing loads.
            CoreBackendWrapper.CoreBackend.RaiseUIEvent += (o, e) =>
            {
                if (e.type == UIEventType.DisplayInfoReady)
                {
                    Globals.mainThreadQueue.TryEnqueue(() =>
                    {
                        LoadDisplayInfoFromBackend();
                        // Raised after every queued load, even when the load returned early as
                        // unsupported or threw and was logged.
                        Events.Controller.DisplaySettingsInitComplete?.Invoke(this, EventArgs.Empty);
                    });
                }
            };
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name; loading passes names explicitly
        /// because it writes fields and must notify derived properties too.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public DisplayType DisplayType
        {
            get => m_displayType;
            private set
            {
                if (m_displayType == value) return;
                m_displayType = value;
                OnPropertyChanged();
            }
        }

        public uint DriverVersion
        {
            get => m_driverVersion;
            private set
            {
                if (m_driverVersion == value) return;
                m_driverVersion = value;
                OnPropertyChanged();
                // Also notifies IsDisplaySupported, because that auto-property's setter raises
                // nothing itself.
                OnPropertyChanged(nameof(IsDisplaySupported));
            }
        }

        public uint QdcmVersion
        {
            get => m_qdcmVersion;
            private set
            {
                if (m_qdcmVersion == value) return;
                m_qdcmVersion = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsDisplaySupported));
            }
        }

        /// <summary>
        /// Set only near the end of a load. It is false when the panel type is unknown, the driver
        /// version is zero or QDCM is below 1.1; otherwise it is true only if at least one feature
        /// key was present. A thrown exception leaves it unchanged.
        /// </summary>
        public bool IsDisplaySupported { get; private set; }

        public bool IsEdgeDimmingSupported
        {
            get => m_isEdgeDimmingSupported;
            private set
            {
                if (m_isEdgeDimmingSupported == value) return;
                m_isEdgeDimmingSupported = value;
                OnPropertyChanged();
            }
        }

        public bool IsAdaptiveContrastSupported
        {
            get => m_isAdaptiveContrastSupported;
            private set
            {
                if (m_isAdaptiveContrastSupported == value) return;
                m_isAdaptiveContrastSupported = value;
                OnPropertyChanged();
            }
        }

        public bool IsPowerEfficientColorSupported
        {
            get => m_isPowerEfficientColorSupported;
            private set
            {
                if (m_isPowerEfficientColorSupported == value) return;
                m_isPowerEfficientColorSupported = value;
                OnPropertyChanged();
            }
        }

        public bool IsContentAdaptiveBacklightSupported
        {
            get => m_isContentAdaptiveBacklightSupported;
            private set
            {
                if (m_isContentAdaptiveBacklightSupported == value) return;
                m_isContentAdaptiveBacklightSupported = value;
                OnPropertyChanged();
            }
        }

        public bool IsAdaptiveContrastVisibilitySupported
        {
            get => m_isAdaptiveContrastVisibilitySupported;
            private set
            {
                if (m_isAdaptiveContrastVisibilitySupported == value) return;
                m_isAdaptiveContrastVisibilitySupported = value;
                OnPropertyChanged();
            }
        }

        public uint EdgeDimmingCurrentLevel
        {
            // The dynamic marker reads as 0, so a level slider shows 0 while dynamic mode is on.
            // The setter compares against the raw field, so reassigning the stored value makes no
            // backend call.
            get => (m_edgeDimmingCurrentLevel == 0xffffffff) ? 0 : m_edgeDimmingCurrentLevel;
            set
            {
                if (m_edgeDimmingCurrentLevel == value) return;
                m_edgeDimmingCurrentLevel = value;
                OnPropertyChanged();
                CoreBackendWrapper.CoreBackend.SetDisplayConfiguration("EdgeDimming", value);
            }
        }

        public uint AdaptiveContrastCurrentLevel
        {
            get => (m_adaptiveContrastCurrentLevel == 0xffffffff) ? 0 : m_adaptiveContrastCurrentLevel;
            set
            {
                if (m_adaptiveContrastCurrentLevel == value) return;
                m_adaptiveContrastCurrentLevel = value;
                OnPropertyChanged();
                
                // Levels stored here are one below the backend's, because backend level 1 is the
                // visibility mode. For example, level 2 is sent as 3 and level 1 is sent as 2,
                // while 0 and the dynamic marker pass through unchanged.
                uint backendValue = (value == 0 || value == 0xffffffff) ? value : value + 1;
                CoreBackendWrapper.CoreBackend.SetDisplayConfiguration("AdaptiveContrast", backendValue);
            }
        }

        public uint PowerEfficientColorCurrentLevel
        {
            get => (m_powerEfficientColorCurrentLevel == 0xffffffff) ? 0 : m_powerEfficientColorCurrentLevel;
            set
            {
                if (m_powerEfficientColorCurrentLevel == value) return;
                m_powerEfficientColorCurrentLevel = value;
                OnPropertyChanged();
                CoreBackendWrapper.CoreBackend.SetDisplayConfiguration("PowerEfficientColor", value);
            }
        }

        public uint EdgeDimmingMaxLevel
        {
            get => m_edgeDimmingMaxLevel;
            private set
            {
                if (m_edgeDimmingMaxLevel == value) return;
                m_edgeDimmingMaxLevel = value;
                OnPropertyChanged();
            }
        }

        public uint AdaptiveContrastMaxLevel
        {
            get => m_adaptiveContrastMaxLevel;
            private set
            {
                if (m_adaptiveContrastMaxLevel == value) return;
                m_adaptiveContrastMaxLevel = value;
                OnPropertyChanged();
            }
        }

        public uint PowerEfficientColorMaxLevel
        {
            get => m_powerEfficientColorMaxLevel;
            private set
            {
                if (m_powerEfficientColorMaxLevel == value) return;
                m_powerEfficientColorMaxLevel = value;
                OnPropertyChanged();
            }
        }

        public bool EdgeDimmingDynamicEnabled
        {
            get => m_edgeDimmingCurrentLevel == 0xffffffff;
            // uint.MaxValue equals the 0xffffffff marker. Turning dynamic mode off sets the level
            // to 0 rather than restoring an earlier level. Both paths go through the level setter,
            // so the backend is updated.
            set => EdgeDimmingCurrentLevel = value ? uint.MaxValue : 0;
        }

        public bool AdaptiveContrastDynamicEnabled
        {
            get => m_adaptiveContrastCurrentLevel == 0xffffffff;
            // The level setter passes the dynamic marker to the backend without the one-step
            // shift.
            set => AdaptiveContrastCurrentLevel = value ? uint.MaxValue : 0;
        }

        public bool PowerEfficientColorDynamicEnabled
        {
            get => m_powerEfficientColorCurrentLevel == 0xffffffff;
            set => PowerEfficientColorCurrentLevel = value ? uint.MaxValue : 0;
        }
        
        public bool LcdContentAdaptiveBacklight
        {
            get => m_lcdContentAdaptiveBacklight;
            set
            {
                if (m_lcdContentAdaptiveBacklight == value) return;
                m_lcdContentAdaptiveBacklight = value;
                OnPropertyChanged();
                // The backend takes the toggle as level 1 or 0.
                CoreBackendWrapper.CoreBackend.SetDisplayConfiguration("ContentAdaptiveBacklight", value ? (uint)1 : 0);
            }
        }

        public bool AdaptiveContrastVisibility
        {
            get => m_adaptiveContrastVisibility;
            set
            {
                if (m_adaptiveContrastVisibility == value) return;                
                m_adaptiveContrastVisibility = value;
                OnPropertyChanged();
                // Writes the same backend key as AdaptiveContrastCurrentLevel: on sends raw level
                // 1 and off sends 0. The stored adaptive contrast level is not updated here, so
                // the two properties can disagree until the next load.
                CoreBackendWrapper.CoreBackend.SetDisplayConfiguration("AdaptiveContrast", value ? (uint)1 : 0);
            }
        }

        private void LoadDisplayInfoFromBackend()
        {
            try
            {
                // A supported driver and QDCM version are not enough on their own; the display
                // also needs at least one recognised feature key.
                bool loadedAny = false;
                var info = CoreBackendWrapper.CoreBackend.GetDisplayInfo();
                if (info.TryGetValue("PanelType", out var panelType))
                {
                    // Any other PanelType string maps to Unknown. If the key is absent, the
                    // previous type is kept.
                    DisplayType = panelType switch
                    {
                        "OLED" => DisplayType.OLED,
                        "LCD" => DisplayType.LCD,
                        _ => DisplayType.Unknown
                    };
                }
                // An unparsable value keeps the previous version, which is 0 on a first load.
                if (info.TryGetValue("DriverVersion", out var driverVersion) && uint.TryParse(driverVersion, out var list))
                {
                    DriverVersion = list;
                }
                if (info.TryGetValue("QdcmVersion", out var qdcmVersion) && uint.TryParse(qdcmVersion, out var i))
                {
                    QdcmVersion = i;
                }
                // For example, 0x00010001 decodes as 1.1 and is supported, 0x00010000 as 1.0 is
                // not, and 0x00020000 as 2.0 is.
                var qdcmMajor = (QdcmVersion >> 16) & 0xFFFF;
                var qdcmMinor = (QdcmVersion) & 0xFFFF;
                var qdcmSupported = qdcmMajor > 1 || (qdcmMajor == 1 && qdcmMinor >= 1);
                // Returning here leaves the feature flags and levels from any earlier load as they
                // were.
                if (DisplayType == DisplayType.Unknown || (DriverVersion == 0 || !qdcmSupported))
                {
                    IsDisplaySupported = false;
                    return;
                }

                // Support depends only on the presence of the CurrentLevel key. A MaxLevel value
                // that is missing or unparsable keeps the previous maximum.
                IsEdgeDimmingSupported = info.ContainsKey("EdgeDimming.CurrentLevel");
                if (IsEdgeDimmingSupported)
                {
                    // Fields are written directly so the setters do not send the loaded value back
                    // to the backend; the explicit notifications below replace the ones the
                    // setters would raise.
                    m_edgeDimmingMaxLevel = ParseUInt(info, "EdgeDimming.MaxLevel", m_edgeDimmingMaxLevel);
                    m_edgeDimmingCurrentLevel = ParseUInt(info, "EdgeDimming.CurrentLevel", m_edgeDimmingCurrentLevel);
                    OnPropertyChanged(nameof(EdgeDimmingMaxLevel));
                    OnPropertyChanged(nameof(EdgeDimmingCurrentLevel));
                    OnPropertyChanged(nameof(EdgeDimmingDynamicEnabled));
                    loadedAny = true;
                }


                // Key presence enables the visibility toggle, but the level slider also needs a
                // raw maximum above 1, since raw 1 is only the visibility mode.
                IsAdaptiveContrastVisibilitySupported = info.ContainsKey("AdaptiveContrast.CurrentLevel");
                if (IsAdaptiveContrastVisibilitySupported)
                {
                    var adaptiveContrastMaxLevelRaw = ParseUInt(info, "AdaptiveContrast.MaxLevel", 0);
                    var adaptiveContrastCurrentLevelRaw = ParseUInt(info, "AdaptiveContrast.CurrentLevel", 0);
                    IsAdaptiveContrastSupported = adaptiveContrastMaxLevelRaw > 1;
                    // For example, a raw maximum of 5 gives a slider maximum of 4.
                    m_adaptiveContrastMaxLevel = adaptiveContrastMaxLevelRaw - 1;
                    // Traced: raw 0 or 1 gives level 0, 0xffffffff stays as the dynamic marker,
                    // and raw 4 gives 3.
                    m_adaptiveContrastCurrentLevel = adaptiveContrastCurrentLevelRaw <= 1 ? 0 : 
                        adaptiveContrastCurrentLevelRaw == 0xffffffff ? 0xffffffff : adaptiveContrastCurrentLevelRaw - 1;

                    // Visibility is on only when the raw level is exactly 1.
                    m_adaptiveContrastVisibility = adaptiveContrastCurrentLevelRaw == 1;

                    OnPropertyChanged(nameof(AdaptiveContrastMaxLevel));
                    OnPropertyChanged(nameof(AdaptiveContrastCurrentLevel));
                    OnPropertyChanged(nameof(AdaptiveContrastDynamicEnabled));
                    OnPropertyChanged(nameof(AdaptiveContrastVisibility));
                    loadedAny = true;
                }

                IsPowerEfficientColorSupported = info.ContainsKey("PowerEfficientColor.CurrentLevel");
                if (IsPowerEfficientColorSupported)
                {
                    m_powerEfficientColorMaxLevel = ParseUInt(info, "PowerEfficientColor.MaxLevel", m_powerEfficientColorMaxLevel);
                    m_powerEfficientColorCurrentLevel = ParseUInt(info, "PowerEfficientColor.CurrentLevel", m_powerEfficientColorCurrentLevel);
                    OnPropertyChanged(nameof(PowerEfficientColorMaxLevel));
                    OnPropertyChanged(nameof(PowerEfficientColorCurrentLevel));
                    OnPropertyChanged(nameof(PowerEfficientColorDynamicEnabled));
                    loadedAny = true;
                }

                IsContentAdaptiveBacklightSupported = info.ContainsKey("ContentAdaptiveBacklight.CurrentLevel");
                if (IsContentAdaptiveBacklightSupported)
                {
                    // A present but unparsable value falls back to 1, which reads as on; only a
                    // parsed 0 turns it off.
                    m_lcdContentAdaptiveBacklight = ParseUInt(info, "ContentAdaptiveBacklight.CurrentLevel", 1) != 0;
                    OnPropertyChanged(nameof(LcdContentAdaptiveBacklight));
                    loadedAny = true;
                }                

                IsDisplaySupported = loadedAny;
            }
            catch (Exception ex)
            {
                // Only the message is logged. Properties set before the failure keep their new
                // values.
                Logger.Get.Error($"Error loading display info from backend: {ex.Message}");
            }
        }

        private static uint ParseUInt(System.Collections.Generic.IDictionary<string, string> info, string key, uint defaultValue)
        {
            // Returns the default when the key is missing or its value is not an unsigned integer,
            // for example "-1" or "abc".
            return info.TryGetValue(key, out var value) && uint.TryParse(value, out var result) ? result : defaultValue;
        }
    }
}
