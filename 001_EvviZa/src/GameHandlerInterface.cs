namespace EvviZa
{
    /// <summary>
    /// PlainText is the fallback when a file matches none of the other formats.
    /// </summary>
    public enum GameProfileFormat
    {
        Json,       // standard JSON
        Xml,        // XML like IGSC config
        Ini,        // INI like DXVK
        KeyValue,   // generic key=value like env file
        PlainText   // fallback if unknown
    }

    public interface IGameHandler
    {
        bool OptimizeGame();
        bool RestoreGame();
        
        GameOptimizedSettings GetOptimizedSettings();
        /// <summary>
        /// Rereads the settings from disk, unlike GetOptimizedSettings.
        /// </summary>
        GameOptimizedSettings RefreshOptimizedSettingsFromFile();
    }

    public interface IGameParser
    {
        /// <summary>
        /// Which format this parser primarily supports.
        /// </summary>
        GameProfileFormat GetSupportedFormat();

        /// <summary>
        /// Load and parse a config file from disk.
        /// Return null if file doesn't exist or can't be parsed.
        /// </summary>
        object LoadConfiguration(string filePath);

        /// <summary>
        /// Save a config to disk. Some formats (IGSC,newprofile) won't implement this.
        /// </summary>
        bool SaveConfiguration(object config, string filePath);

        /// <summary>
        /// Determine if the config has meaningful content to save (not "null" or empty).
        /// </summary>
        bool HasContent(object config);

        /// <summary>
        /// Combines a user config with an optimized config under the given settings; the returned
        /// object is in the same per-format shape that SaveConfiguration accepts.
        /// </summary>
        object MergeConfigurations(object userConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings);

        void DetermineOptimizableGroups(object userConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings);
        void PopulateOptimizableSettings(object userConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings);
        /// <summary>
        /// gameDefaultValue is the value to report for a setting the current user config does not
        /// contain.
        /// </summary>
        void RefreshCurrentValuesFromConfig(object currentUserConfig, object optimizedConfig, GameOptimizedSettings optimizedSettings, string gameDefaultValue);
    }

    public interface ILogger
    {
        /// <summary>
        /// Each level takes a tag plus a format string with params arguments, so callers can pass
        /// no arguments at all.
        /// </summary>
        void Debug(string tag, string format, params object[] args);
        void Info(string tag, string format, params object[] args);
        void Warning(string tag, string format, params object[] args);
        void Error(string tag, string format, params object[] args);
    }
}
