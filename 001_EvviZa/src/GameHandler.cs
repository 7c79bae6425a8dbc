/*
 * Drives one game's optimize and restore cycle. The constructor loads the settings metadata and
 * the optimized profile once, then asks the parser which settings can be optimized and what their
 * values are. OptimizeGame backs up the user config with a timestamped copy, merges the profile
 * into it and saves. RestoreGame merges values back from the oldest backup and then deletes every
 * backup. One GameOptimizedSettings instance is filled in place and handed to callers, so a
 * refresh changes the object they already hold. Failures are logged and reported as false rather
 * than thrown.
 */
using System;
using System.IO;

namespace EvviZa;

// Orchestrates the optimize/restore workflow for a single game.
// All format-specific work is delegated to an IGameParser implementation.
public class GameHandler : IGameHandler
{
    /// <summary>
    /// Fallback value stored as a setting's value when a config file does not contain that setting;
    /// BaseGameParser uses it the same way in PopulateSettingsFromLookups.
    /// </summary>
    public const string GameDefaultValue = "Game Default";

    private static readonly GameSettingsLog.TaggedLogger
        _log = GameSettingsLog.GetLogger("EvviZa.GameHandler");

    private readonly IGameParser m_gameParser;
    private readonly Game m_game;
    /// <summary>
    /// Loaded once in the constructor and never reloaded. It stays null when the optimized profile
    /// file is missing, which makes optimization fail and skips populating the settings.
    /// </summary>
    private readonly object m_optimizedConfig;

    /// <summary>
    /// Starts empty so callers get a usable object even without a metadata file; all later work
    /// changes this same instance.
    /// </summary>
    private GameOptimizedSettings m_optimizedSettings = new GameOptimizedSettings();

    public GameHandler(Game game, IGameParser gameParser)
    {
        m_game = game;
        m_gameParser = gameParser;

        // Metadata is parsed before PopulateOptimizedSettingsFromGame because that call fills in
        // the object produced here.
        if (File.Exists(game.MetadataPath))
            m_optimizedSettings = SettingsMetadataParser.ParseSettingsMetadata(game.MetadataPath);

        if (File.Exists(game.OptimizedProfile))
            m_optimizedConfig = m_gameParser.LoadConfiguration(game.OptimizedProfile);

        PopulateOptimizedSettingsFromGame(game);
    }

    /// <summary>
    /// Both the user config path and the profile path must be set; if either is empty the method
    /// returns false without touching the disk.
    /// </summary>
    public bool OptimizeGame() =>
        (String.IsNullOrEmpty(m_game.ConfigPath) || String.IsNullOrEmpty(m_game.OptimizedProfile))
        ? false
        : OptimizeGameConfig(m_game);

    public bool RestoreGame() =>
        String.IsNullOrEmpty(m_game.ConfigPath)
        ? false
        : RestoreOriginalConfig(m_game);

    public GameOptimizedSettings GetOptimizedSettings()
    {
        return m_optimizedSettings;
    }

    // Re-reads current setting values from the config file without recomputing
    // the optimizable group structure. Used to refresh the GUI after the file
    // is added or removed.
    public GameOptimizedSettings RefreshOptimizedSettingsFromFile()
    {
        try
        {
            // With no config path there is nothing to read, so the settings come back unchanged
            // and ConfigFileExists keeps its previous value.
            if (String.IsNullOrEmpty(m_game.ConfigPath))
            {
                return m_optimizedSettings;
            }

            bool fileExists = File.Exists(m_game.ConfigPath);
            // Recorded before the early return so the GUI can see that the file is gone, while the
            // earlier values stay in place.
            m_optimizedSettings.ConfigFileExists = fileExists;

            if (!fileExists)
            {
                _log.Warning("Config file not found during refresh: '{0}'", m_game.ConfigPath);
                return m_optimizedSettings;
            }

            object currentUserConfig = m_gameParser.LoadConfiguration(m_game.ConfigPath);

            // The group structure built in the constructor is kept; only CurrentValue and
            // OptimizedValue are rewritten, using the profile object loaded at construction.
            m_gameParser.RefreshCurrentValuesFromConfig(
                currentUserConfig, m_optimizedConfig, m_optimizedSettings, GameDefaultValue);

            _log.Debug("Refreshed settings from '{0}'", m_game.ConfigPath);

            return m_optimizedSettings;
        }
        catch (Exception e)
        {
            _log.Error("RefreshOptimizedSettingsFromFile failed for '{0}': {1}",
                       m_game.ConfigPath, e.Message);
            return m_optimizedSettings;
        }
    }

    public GameProfileFormat GetSupportedFormat()
    {
        return m_gameParser.GetSupportedFormat();
    }

    private bool CreateBackup(string configPath)
    {
        try
        {
            if (!File.Exists(configPath))
            {
                return false;
            }

            // The timestamp is fixed-width and year-first, so sorting the names puts the backups
            // in creation order, which RestoreBackup relies on.
            string backupPath = configPath + ".backup." + DateTime.Now.ToString("yyyyMMdd_HHmmssffff");
            File.Copy(configPath, backupPath, overwrite: true);

            _log.Debug("Created backup '{0}'", backupPath);
            return true;
        }
        catch (Exception e)
        {
            _log.Error("CreateBackup failed for '{0}': {1}", configPath, e.Message);
            return false;
        }
    }

    private bool RestoreBackup(string configPath, bool selectiveRestore)
    {
        try
        {
            string backupDir = Path.GetDirectoryName(configPath);
            string fileName = Path.GetFileName(configPath);
            if (backupDir == null)
            {
                return false;
            }

            // The pattern matches every backup of this file name in the same folder, including
            // backups from earlier optimize runs.
            string[] backupFiles = Directory.GetFiles(backupDir, fileName + ".backup.*");
            if (backupFiles.Length == 0)
            {
                _log.Warning("No backup files found for '{0}'", configPath);
                return false;
            }

            // After sorting, the first entry is the oldest backup, which holds the original file,
            // and the last is the one taken just before the latest optimize.
            Array.Sort(backupFiles);
            string backup = selectiveRestore ? backupFiles[0] : backupFiles[backupFiles.Length - 1];

            bool ok;
            if (selectiveRestore)
            {
                // Selective restore goes through the parser's merge instead of a file copy, so the
                // current file is the base and values are taken from the original backup.
                ok = SelectiveRestoreFromBackup(configPath, backup);
            }
            else
            {
                // A rollback overwrites the config with an exact copy of the newest backup.
                File.Copy(backup, configPath, overwrite: true);
                ok = true;
            }

            // All backups are deleted only after a successful selective restore, and a rollback
            // deletes only the backup it used; a failed restore keeps them for another attempt.
            if (ok && selectiveRestore)
            {
                CleanupBackupFiles(configPath);
            }
            else if (ok)
            {
                // Only the newest backup is deleted, so the oldest one stays and a later
                // RestoreGame can still reach the file as it was before any optimization.
                File.Delete(backup);
            }
            return ok;
        }
        catch (Exception e)
        {
            _log.Error("RestoreBackup failed for '{0}': {1}", configPath, e.Message);
            return false;
        }
    }

    /// <summary>
    /// Deletes each file that matches the backup pattern. A failure partway through leaves the
    /// remaining backups, logs a warning and returns false.
    /// </summary>
    private bool CleanupBackupFiles(string configPath)
    {
        try
        {
            string? backupDir = Path.GetDirectoryName(configPath);
            string fileName = Path.GetFileName(configPath);
            if (backupDir == null)
            {
                return false;
            }

            foreach (string backup in Directory.GetFiles(backupDir, fileName + ".backup.*"))
            {
                File.Delete(backup);
            }
            return true;
        }
        catch (Exception e)
        {
            _log.Warning("CleanupBackupFiles failed for '{0}': {1}", configPath, e.Message);
            return false;
        }
    }

    public bool OptimizeGameConfig(Game game)
    {
        // Tracks whether this run made a backup, so the catch rolls back only when this run could
        // have changed the file.
        bool backupCreated = false;
        try
        {
            // Throwing sends these cases to the catch, which restores nothing, since no new backup
            // was made.
            if (!File.Exists(game.ConfigPath)) throw new FileNotFoundException("User config file not found: " + game.ConfigPath);
            if (m_optimizedConfig == null) throw new FileNotFoundException("Optimized profile not found: " + game.OptimizedProfile);

            // No merge is attempted without a backup, so the config is never rewritten unless
            // there is a copy to restore from.
            if (!CreateBackup(game.ConfigPath))
            {
                _log.Error("Failed to create backup for '{0}'", game.ConfigPath);
                return false;
            }
            backupCreated = true;

            object userConfig = m_gameParser.LoadConfiguration(game.ConfigPath);
            // The parser receives m_optimizedSettings so it can decide, setting by setting, what
            // to take from the profile.
            object mergedConfig = m_gameParser.MergeConfigurations(userConfig, m_optimizedConfig, m_optimizedSettings);
            // A false result from SaveConfiguration is returned as it is; unlike an exception, it
            // does not trigger a rollback, and the new backup stays.
            bool ok = m_gameParser.SaveConfiguration(mergedConfig, game.ConfigPath);

            if (ok)
                _log.Info("Optimized '{0}'", m_game.OptimizedProfile);
            else
                _log.Error("SaveConfiguration failed for '{0}'", game.ConfigPath);

            return ok;
        }
        catch (Exception e)
        {
            _log.Error("OptimizeGameConfig failed for '{0}': {1}", game.ConfigPath, e.Message);
            // A failed merge or save puts back this run's whole backup file and then deletes it.
            if (backupCreated)
                RestoreBackup(game.ConfigPath, selectiveRestore: false);
            return false;
        }
    }

    public bool RestoreOriginalConfig(Game game)
    {
        // A null path becomes an empty string so RestoreBackup always gets a string. Selective
        // mode uses the oldest backup and removes all backups on success.
        bool ok = RestoreBackup(game.ConfigPath ?? String.Empty, selectiveRestore: true);
        if (ok)
            _log.Info("Restored original config for '{0}'", game.ConfigPath);
        else
            _log.Warning("RestoreOriginalConfig failed for '{0}'", game.ConfigPath);

        return ok;
    }

    /// <summary>
    /// Loads the file with the game's parser and reports whether it has content. Any exception,
    /// including a parse error, gives false.
    /// </summary>
    public bool ValidateConfiguration(string configPath)
    {
        try
        {
            if (!File.Exists(configPath))
            {
                return false;
            }

            object config = m_gameParser.LoadConfiguration(configPath);
            return m_gameParser.HasContent(config);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The current file is the base of the merge and the oldest backup takes the place of the
    /// optimized profile, so the merge carries original values back for the settings it handles.
    /// </summary>
    private bool SelectiveRestoreFromBackup(string currentConfigPath, string backupConfigPath)
    {
        try
        {
            object currentConfig = m_gameParser.LoadConfiguration(currentConfigPath);
            object originalConfig = m_gameParser.LoadConfiguration(backupConfigPath);
            object restoredConfig = m_gameParser.MergeConfigurations(currentConfig, originalConfig, m_optimizedSettings);
            return m_gameParser.SaveConfiguration(restoredConfig, currentConfigPath);
        }
        catch (Exception e)
        {
            _log.Error("SelectiveRestoreFromBackup failed for '{0}': {1}", currentConfigPath, e.Message);
            return false;
        }
    }

    /// <summary>
    /// Called only from the constructor. ConfigFileExists is set to false when the user config is
    /// missing, and with no profile the settings keep only what the metadata gave them.
    /// </summary>
    private void PopulateOptimizedSettingsFromGame(Game game)
    {
        try
        {
            if (!File.Exists(game.ConfigPath))
            {
                m_optimizedSettings.ConfigFileExists = false;
                return;
            }

            if (m_optimizedConfig == null)
            {
                return;
            }

            object currentUserConfig = m_gameParser.LoadConfiguration(game.ConfigPath);
            // Grouping runs before population, and both calls use the same user config object,
            // which is loaded only once.
            m_gameParser.DetermineOptimizableGroups(currentUserConfig, m_optimizedConfig, m_optimizedSettings);
            m_gameParser.PopulateOptimizableSettings(currentUserConfig, m_optimizedConfig, m_optimizedSettings);
        }
        catch (Exception e)
        {
            // An error leaves the settings partly filled, but the handler is still constructed.
            _log.Warning("PopulateOptimizedSettingsFromGame failed for '{0}': {1}", game.ConfigPath, e.Message);
        }
    }
}
