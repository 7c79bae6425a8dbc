using Newtonsoft.Json;

namespace EvviZa.SupportedGames.Common
{
    // Base interface for all game profile parsing functionality - read and write
    public interface IGameProfileParser 
    {
        // Core configuration handling methods
        // Optimizes the game configuration file for performance
        public bool OptimizeGameConfig(Game game);
        
        // Restores the game configuration file from backup
        public bool RestoreOriginalConfig(Game game);
        
        // Validates that a configuration file is properly formatted
        bool ValidateConfiguration(string configPath);

        // Creates a backup of the original configuration file
        bool CreateBackup(string configPath);

        // Restores the configuration from backup
        bool RestoreBackup(string configPath, bool selectiveRestore);

        // Removes all backup files (.bak) for the specified game config and all subdirs
        bool CleanupBackupFiles(string configPath);

        // Gets the file types this provider can handle
        GameProfileFormat GetSupportedFormat();
    }

    /// <summary>
    /// Orchestration layer above IGameProfileParser; one game may involve several parsers or other
    /// steps.
    /// </summary>
    public interface IGameHandler
    {
        // Main optimization method - orchestrates all operations
        bool OptimizeGame(Game game);
        
        // Main restoration method - orchestrates restoration operations
        bool RestoreGame(Game game);
        
        // Get current optimized settings state
        GameOptimizedSettings GetOptimizedSettings();
        
        // Refresh optimized settings from current config file
        GameOptimizedSettings RefreshOptimizedSettingsFromFile();
    }

    /// <summary>
    /// Enumeration defining the supported file formats for game profile files
    /// </summary>
    public enum GameProfileFormat
    {
        // Game profile files are in JSON format
        Json,
        
        // Game profile files are in XML format
        Xml,
        
        // Game profile files are in INI format
        Ini,
        
        // Game profile files are in Valve's Key Value format
        KeyValue,
        
        // Game profile files are in plain text
        PlainText
    }
}
