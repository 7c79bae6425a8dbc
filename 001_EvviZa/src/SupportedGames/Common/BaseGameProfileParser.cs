using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace EvviZa.SupportedGames.Common
{
    /// <summary>
    /// The shared backup, restore and path handling used by every game parser.
    /// </summary>
    public abstract class BaseGameProfileParser : IGameProfileParser
    {
        // Path placeholders that can be used in config file paths
        protected const string SteamUserdataPlaceholder = "{STEAM_USERDATA}";
        /// <summary>
        /// A path that starts with this placeholder followed by steamapps\common\&lt;folder&gt; is
        /// resolved by searching every Steam library, and any other use of it is a plain text
        /// replacement.
        /// </summary>
        protected const string SteamInstallPathPlaceholder = "{STEAM_INSTALL_PATH}";
        
        // Cached Steam installation path for performance (thread-safe)
        private static string? s_cachedSteamInstallPath = null;
        /// <summary>
        /// This lock guards the one-time registry lookup, and the cached value is shared by all
        /// parser instances in the process.
        /// </summary>
        private static readonly object s_steamPathLock = new object();

        // Default value constant for settings that don't exist in config files
        protected const string GameDefaultValue = "Game Default";

        #region Abstract methods - Must be implemented by derived classes
        
        /// <summary>
        /// Selective restore applies only these groups, and each parser decides what they contain.
        /// </summary>
        protected abstract string[] GetOptimizableGroups();
        
        /// <summary>
        /// Performs selective restoration from backup - only restores settings in optimizable groups.
        /// Other user settings are preserved to avoid overwriting unrelated config changes.
        /// </summary>
        protected abstract bool SelectiveRestoreFromBackup(string currentConfigPath, string backupConfigPath);
        
        public abstract bool OptimizeGameConfig(Game game);
        
        public abstract bool RestoreOriginalConfig(Game game);
        
        public abstract bool ValidateConfiguration(string configPath);
        
        public abstract GameProfileFormat GetSupportedFormat();
        
        #endregion

        #region Virtual methods - Common implementations that can be overridden

        /// <summary>
        /// The timestamp has sub-second resolution, so each optimize keeps its own backup and the
        /// oldest one still holds the original file.
        /// </summary>
        public virtual bool CreateBackup(string configPath)
        {
            try
            {
                var resolvedPath = ResolveConfigPath(configPath);
                
                if (!File.Exists(resolvedPath))
                    return false;
                
                // Create a timestamped backup file in the same directory as the original
                var backupPath = resolvedPath + ".backup." + DateTime.Now.ToString("yyyyMMdd_HHmmssffff");
                
                // Copy the original file to the backup location
                File.Copy(resolvedPath, backupPath, true);
                
                return true;
            }
            catch { }
            
            return false;
        }

        /// <summary>
        /// Backups are ordered by name. A selective restore brings back the oldest one, the original
        /// file, and then deletes every backup; a rollback puts back the newest one and deletes only
        /// that one.
        /// </summary>
        public virtual bool RestoreBackup(string configPath, bool selectiveRestore)
        {
            try
            {
                var resolvedPath = ResolveConfigPath(configPath);
                // Find the most recent backup file
                var directory = Path.GetDirectoryName(resolvedPath);
                var fileName = Path.GetFileName(resolvedPath);
                
                if (directory == null) return false;
                
                // Look for the latest backup file matching the pattern
                var backupFiles = Directory.GetFiles(directory, fileName + ".backup.*");
                if (backupFiles.Length == 0) return false;
                
                // Sort by filename (timestamped backup files will be sorted chronologically alphabetically)
                Array.Sort(backupFiles);
                // The fixed-width yyyyMMdd_HHmmssffff stamp sorts the same by text and by time; for
                // example, "20240101_0900000000" sorts before "20240101_1000000000".
                var backup = selectiveRestore ? backupFiles[0] : backupFiles[backupFiles.Length - 1];
                
                // Choose restore method based on parameter
                bool result;
                if (selectiveRestore)
                {
                    result = SelectiveRestoreFromBackup(resolvedPath, backup);
                }
                else
                {
                    File.Copy(backup, resolvedPath, true);
                    result = true;
                }
                
                // Clean up backup files after successful restore
                if (result && selectiveRestore)
                {
                    // This is given the unresolved path and resolves it again, so both calls must
                    // resolve to the same directory.
                    CleanupBackupFiles(configPath);
                }
                else if (result)
                {
                    File.Delete(backup);
                }
                
                return result;
            }
            catch { }
            
            return false;
        }

        public virtual bool CleanupBackupFiles(string configPath)
        {
            try
            {
                var resolvedPath = ResolveConfigPath(configPath);
                var directory = Path.GetDirectoryName(resolvedPath);
                var fileName = Path.GetFileName(resolvedPath);
                
                if (directory == null) return false;
                
                // Find and delete all backup files
                var backupFiles = Directory.GetFiles(directory, fileName + ".backup.*");
                
                // The loop stops at the first file that cannot be deleted and returns false,
                // leaving the remaining backups in place.
                foreach (var backupFile in backupFiles)
                {
                    File.Delete(backupFile);
                }
                
                return true;
            }
            catch { }
            return false;
        }
        #endregion

        #region Helper methods
        
        /// <summary>
        /// Resolves configuration file paths, handling special placeholders.
        /// Supports: {STEAM_USERDATA}, {STEAM_INSTALL_PATH}, and standard environment variables like %USERPROFILE%
        /// 
        /// SteamInstallPath method: {STEAM_INSTALL_PATH}/steamapps/common/GameFolder/config.cfg
        /// SteamUserdata method: {STEAM_USERDATA}/730/local/cfg/config.cfg
        /// Both placeholders automatically find the active Steam installation and user profiles
        /// </summary>
        protected string ResolveConfigPath(string configPath)
        {
            // First resolve Steam installation path and game folder paths if present
            if (configPath.Contains(SteamInstallPathPlaceholder))
            {
                // Find the placeholder position and extract everything after it
                int placeholderPos = configPath.IndexOf(SteamInstallPathPlaceholder);
                if (placeholderPos >= 0)
                {
                    int start = placeholderPos + SteamInstallPathPlaceholder.Length;
                    // The rest of the path after the placeholder, e.g.
                    // "steamapps/common/Game/cfg/a.cfg".
                    string relativePath = configPath.Substring(start).TrimStart('\\', '/');
                    
                    // Check for standard Steam game folder pattern: {STEAM_INSTALL_PATH}\steamapps\common\GameFolder
                    if (relativePath.StartsWith(@"steamapps\common\", StringComparison.OrdinalIgnoreCase) ||
                        relativePath.StartsWith("steamapps/common/", StringComparison.OrdinalIgnoreCase))
                    {
                        // Standard Steam game folder pattern detected
                        string gameFolderPath = relativePath.Substring("steamapps/common/".Length);
                        // Both separator styles have the same length, so slicing by
                        // "steamapps/common/" works for backslash paths too.
                        int firstSeparator = gameFolderPath.IndexOfAny(['\\', '/']);
                        
                        string gameFolderName; // e.g., "Counter-Strike Global Offensive"
                        string subPath;        // e.g., "csgo/cfg/config.cfg"
                        
                        // A separator at position 0 cannot occur, because any leading separators
                        // were already trimmed.
                        if (firstSeparator > 0)
                        {
                            gameFolderName = gameFolderPath.Substring(0, firstSeparator);
                            subPath = gameFolderPath.Substring(firstSeparator).TrimStart('\\', '/');
                        }
                        else
                        {
                            gameFolderName = gameFolderPath;
                            subPath = "";
                        }
                        
                        // Find game folder across all Steam libraries
                        string? gameInstallPath = FindSteamGameInstallPath(gameFolderName);
                        // If the game folder is not found, the placeholder stays in the path and
                        // the file checks later fail.
                        if (!string.IsNullOrEmpty(gameInstallPath))
                        {
                            // Construct the full game path
                            if (!string.IsNullOrEmpty(subPath))
                            {
                                configPath = Path.Combine(gameInstallPath, subPath);
                            }
                            else
                            {
                                configPath = gameInstallPath;
                            }
                        }
                    }
                    else
                    {                                                
                        // Standard {STEAM_INSTALL_PATH} replacement for direct Steam paths
                        var steamInstallPath = GetSteamInstallPath();
                        if (!string.IsNullOrEmpty(steamInstallPath))
                        {
                            configPath = configPath.Replace(SteamInstallPathPlaceholder, steamInstallPath);
                        }
                    }
                    
                }
            }
            
            // Resolve Steam user ID directory patterns if present
            if (configPath.Contains(SteamUserdataPlaceholder))
            {
                // Null makes the lookup fall back to the most recently modified user folder.
                string? relativePath = null;
                
                // Extract relative path after {STEAM_USERDATA} (e.g., "730\local\cfg\config.cfg")
                int placeholderPos = configPath.IndexOf(SteamUserdataPlaceholder);
                if (placeholderPos >= 0)
                {
                    int start = placeholderPos + SteamUserdataPlaceholder.Length;
                    if (start < configPath.Length)
                    {
                        string extractedPath = configPath.Substring(start);
                        // Remove leading path separators
                        extractedPath = extractedPath.TrimStart('\\', '/');
                        if (!string.IsNullOrEmpty(extractedPath))
                        {
                            relativePath = extractedPath;
                        }
                    }
                }
                
                // Find the actual Steam user ID directory that contains the config file
                string? activeSteamDir = FindActiveSteamUserdataDir(relativePath);
                if (activeSteamDir != null)
                {
                    // Replace placeholder with actual Steam userdata directory
                    string resolvedPath = configPath.Replace(SteamUserdataPlaceholder, activeSteamDir);
                    configPath = resolvedPath;
                }
            }
            
            // Expand environment variables like %USERPROFILE%
            return Environment.ExpandEnvironmentVariables(configPath);
        }
        
        /// <summary>
        /// Gets the actual location where OptimizedProfiles are stored
        /// </summary>
        protected string GetProfilesDirectory()
        {
            // OptimizedProfiles are always stored relative to the application directory
            return Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "",
                "OptimizedProfiles"
            );
        }
        
        /// <summary>
        /// Gets the Steam installation path from the Windows registry
        /// </summary>
        protected string GetSteamInstallPath()
        {
            // Return cached value if available
            if (s_cachedSteamInstallPath != null)
                return s_cachedSteamInstallPath;
                
            // Double-checked locking: the registry is read at most once, and an empty result is
            // also cached, so Steam installed later is not detected until restart.
            lock (s_steamPathLock)
            {
                // Double-check after acquiring lock
                if (s_cachedSteamInstallPath != null)
                    return s_cachedSteamInstallPath;
                    
                string installPath = "";
                
                try
                {
                    // Try to read Steam installation path from registry
                    string? registryPath = Registry.LocalMachine
                        .OpenSubKey(@"SOFTWARE\Valve\Steam")?
                        .GetValue("InstallPath")?.ToString();
                    
                    if (!string.IsNullOrEmpty(registryPath))
                    {
                        installPath = registryPath;
                    }
                }
                catch (Exception)
                {
                }
                
                if (string.IsNullOrEmpty(installPath))
                {
                    // Try alternative registry location if first fails
                    try
                    {
                        // The ! suppresses only the compiler warning; a missing value throws and
                        // is caught, leaving the path empty.
                        string? alternativePath = Registry.LocalMachine
                            .OpenSubKey(@"SOFTWARE\Wow6432Node\Valve\Steam")?
                            .GetValue("InstallPath")!.ToString();
                        
                        if (!string.IsNullOrEmpty(alternativePath))
                        {
                            installPath = alternativePath;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                
                s_cachedSteamInstallPath = installPath;
                return installPath;
            }
        }
        
        /// <summary>
        /// Finds the Steam installation directory for a specific game folder
        /// </summary>
        protected string? FindSteamGameInstallPath(string gameFolderName)
        {
            try
            {
                var steamInstallPath = GetSteamInstallPath();
                if (string.IsNullOrEmpty(steamInstallPath))
                    return null;
                
                // Primary Steam library: steamapps/common/
                var libraryFolders = new List<string> { steamInstallPath };
                
                // Find additional Steam library folders from libraryfolders.vdf
                var libraryFoldersFile = Path.Combine(steamInstallPath, "steamapps", "libraryfolders.vdf");
                if (File.Exists(libraryFoldersFile))
                {
                    // This is a line-based scan, not a full VDF parser, and it expects "path" and
                    // its value to be on the same line.
                    var lines = File.ReadAllLines(libraryFoldersFile);
                    string? currentPath = null;
                    
                    foreach (var line in lines)
                    {
                        // Look for "path" entries in the VDF file
                        if (line.Contains("\"path\""))
                        {
                            // Extract path from format: "path"		"C:\\...\\Steam"
                            int pathStart = line.IndexOf("\"path\"");
                            if (pathStart >= 0)
                            {
                                // Find the opening quote after "path"
                                int quoteStart = line.IndexOf("\"", pathStart + 6);
                                if (quoteStart >= 0)
                                {
                                    quoteStart++; // Move past opening quote
                                    int quoteEnd = line.IndexOf("\"", quoteStart);
                                    if (quoteEnd > quoteStart)
                                    {
                                        currentPath = line.Substring(quoteStart, quoteEnd - quoteStart);
                                        // Unescape double backslashes
                                        currentPath = currentPath.Replace(@"\\", @"\");
                                        
                                        // The list check compares strings exactly, so the same
                                        // folder spelled with different casing is added twice,
                                        // which is harmless.
                                        if (Directory.Exists(currentPath) && !libraryFolders.Contains(currentPath))
                                        {
                                            libraryFolders.Add(currentPath);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                
                // Search for game folder in all Steam library paths
                foreach (var libraryPath in libraryFolders)
                {
                    // Libraries are searched in order, so the main install path wins when a folder
                    // exists in several libraries.
                    var gameFolderPath = Path.Combine(libraryPath, "steamapps", "common", gameFolderName);
                    if (Directory.Exists(gameFolderPath))
                    {
                        return gameFolderPath;
                    }
                }
                
                // If we reach here, the game folder wasn't found in any Steam library
                return null;
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Finds the active Steam user ID directory that contains the specified config file
        /// </summary>
        /// <param name="relativePath">Optional relative path within userdata folder (e.g., "730\\local\\cfg\\cs2_machine.vcfg")</param>
        private string? FindActiveSteamUserdataDir(string? relativePath = null)
        {
            try
            {
                var steamBasePath = Path.Combine(GetSteamInstallPath(), "userdata");
                if (Directory.Exists(steamBasePath))
                {
                    // Get all user ID directories (numeric folders)
                    var userDirs = Directory.GetDirectories(steamBasePath)
                        .Where(d => long.TryParse(Path.GetFileName(d), out _))
                        .Select(d => new DirectoryInfo(d))
                        .OrderByDescending(d => d.LastWriteTime) // Sort by most recently modified
                        .ToList();
                    
                    // If relative path provided, find the user folder that actually contains the specific file
                    if (!string.IsNullOrEmpty(relativePath))
                    {
                        // Convert forward slashes to backslashes for path compatibility
                        relativePath = relativePath.Replace('/', Path.DirectorySeparatorChar)
                                                  .Replace('\\', Path.DirectorySeparatorChar);
                        
                        foreach (var userDir in userDirs)
                        {
                            var fullConfigPath = Path.Combine(userDir.FullName, relativePath);
                            if (File.Exists(fullConfigPath))
                            {
                                return userDir.FullName; // Return the folder that actually contains the file
                            }
                        }
                    }
                    
                    // Fallback: Return most recent folder if relative path not provided or no match found
                    if (userDirs.Count > 0)
                    {
                        // If no folder holds the file, this falls back to the most recently
                        // modified account, so the resolved path can point to a file that does not
                        // exist.
                        return userDirs[0].FullName;
                    }
                }
                
                return null; // No valid directory found
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
