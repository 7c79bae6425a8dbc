using System.ComponentModel;

namespace EvviZa.SupportedGames.Common
{
    /// <summary>
    /// Represents a collection of optimizable game settings with their current metadata
    /// Used to track which settings have changed from defaults and refresh UI on restore
    /// </summary>
    public class GameOptimizedSettings : Dictionary<string, GameSettingsSchema>
    {
        /// <summary>
        /// Optional notes about optimization status or warnings
        /// </summary>
        public string OptimizationDetails { get; set; } = string.Empty;
        
        /// <summary>
        /// Indicates whether the game configuration file exists
        /// </summary>
        public bool ConfigFileExists { get; set; } = true;
    }

    /// <summary>
    /// Represents the current state and metadata for a single optimizable setting
    /// </summary>
    public class GameSettingsSchema : INotifyPropertyChanged
    {
        /// <summary>
        /// Unique identifier matching the JSON metadata (e.g., "r_csgo_shadow_quality")
        /// </summary>
        public string SettingName { get; set; } = string.Empty;
        
        /// <summary>
        /// Current value from game config file
        /// </summary>
        private string m_currentValue = string.Empty;
        /// <summary>
        /// The display property is the one notified, because bindings read CurrentValueDisplay
        /// rather than this raw value.
        /// </summary>
        public string CurrentValue 
        { 
            get => m_currentValue; 
            set 
            { 
                // Setting the same value again raises no change event.
                if (m_currentValue != value)
                {
                    m_currentValue = value;
                    OnPropertyChanged(nameof(CurrentValueDisplay));
                }
            } 
        }
        
        /// <summary>
        /// Product-determined optimized value for reference
        /// </summary>
        private string m_optimizedValue = string.Empty;
        /// <summary>
        /// The setter mirrors CurrentValue and raises a notification only for
        /// OptimizedValueDisplay.
        /// </summary>
        public string OptimizedValue 
        { 
            get => m_optimizedValue; 
            set 
            { 
                if (m_optimizedValue != value)
                {
                    m_optimizedValue = value;
                    OnPropertyChanged(nameof(OptimizedValueDisplay));
                }
            } 
        }
        
        /// <summary>
        /// Human-readable name for UI display
        /// </summary>
        public string UiName { get; set; } = string.Empty;
        
        /// <summary>
        /// Section name for UI grouping
        /// </summary>
        public string UiSection { get; set; } = string.Empty;
        
        // Metadata properties from SettingsMetadata.json which is the source of truth
        
        /// <summary>
        /// Detailed description of the setting
        /// </summary>
        public string Description { get; set; } = string.Empty;
        
        /// <summary>
        /// Mapping from actual config values to UI-friendly display values
        /// </summary>
        public Dictionary<string, string> ValuesUiMap { get; set; } = new Dictionary<string, string>();
        
        /// <summary>
        /// Original group path from metadata (e.g., "Settings.r_csgo_shadow_quality")
        /// </summary>
        public string GroupPath { get; set; } = string.Empty;
        
        /// <summary>
        /// Display value for current setting - shows UI-friendly value if mapping exists
        /// </summary>
        public string CurrentValueDisplay => 
            ValuesUiMap != null && ValuesUiMap.ContainsKey(m_currentValue) 
                ? ValuesUiMap[m_currentValue] 
                : m_currentValue;

        /// <summary>
        /// Display value for optimized setting - shows UI-friendly value if mapping exists
        /// </summary>
        public string OptimizedValueDisplay => 
            ValuesUiMap != null && ValuesUiMap.ContainsKey(m_optimizedValue) 
                ? ValuesUiMap[m_optimizedValue] 
                : m_optimizedValue;

        /// <summary>
        /// Changes to UiName, Description, ValuesUiMap and the other auto-properties raise no
        /// notification.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
