/*
 * Turns stored paths into absolute ones. Profile names are resolved against an OptimizedProfiles
 * folder next to the running assembly, and config paths have their Steam placeholders replaced
 * with locations found on this machine. The Steam install path comes from the registry and the
 * library list from libraryfolders.vdf; both are cached in static fields for the life of the
 * process. ResolveConfigPath handles the install-path placeholder first, then the userdata
 * placeholder, then environment variables. A placeholder that cannot be resolved stays in the
 * returned path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System;

namespace EvviZa;

public static class GamePathResolver
{
    private const string m_steamUserdataPlaceholder     = "{STEAM_USERDATA}";
    private const string m_steamInstallPathPlaceholder  = "{STEAM_INSTALL_PATH}";

    /// <summary>
    /// Null means the path has not been looked up yet; an empty string is a cached miss, so a
    /// missing Steam install is not queried again.
    /// </summary>
    private static string        m_cachedSteamInstallPath    = null;
    private static List<string>  m_cachedLibraryFolders      = null;

    public static string GetProfilesDirectory()
    {
        // If no directory can be found for the assembly, the empty fallback makes the profiles
        // folder relative to the working directory.
        string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
        return Path.Combine(assemblyDir, "OptimizedProfiles");
    }

    public static string ResolveOptimizedProfile(string optimizedProfile)
    {
        if (string.IsNullOrEmpty(optimizedProfile))
        {
            return optimizedProfile;
        }

        // Rooted paths are returned as given; anything else, such as a bare file name, is taken to
        // live in the profiles folder.
        if (!Path.IsPathRooted(optimizedProfile))
        {
            return Path.Combine(GetProfilesDirectory(), optimizedProfile);
        }

        return optimizedProfile;
    }

    public static string ResolveConfigPath(string configPath)
    {
        int pos = configPath.IndexOf(m_steamInstallPathPlaceholder);
        
        if (pos >= 0)
        {
            // The text after the placeholder, with leading separators removed, decides between a
            // per-game search across libraries and a plain substitution.
            string relativePath = configPath.Substring(pos + m_steamInstallPathPlaceholder.Length).TrimStart('\\', '/');
            if (relativePath.StartsWith("steamapps\\common\\", StringComparison.OrdinalIgnoreCase) ||
                relativePath.StartsWith("steamapps/common/", StringComparison.OrdinalIgnoreCase))
            {
                // Both prefix spellings have the same length, so one Substring works for either.
                // Example: "steamapps\common\Game\cfg\a.ini" gives the folder "Game" and the
                // sub-path "cfg\a.ini".
                string pathWithoutPrefix = relativePath.Substring("steamapps/common/".Length);
                int splitIndex = pathWithoutPrefix.IndexOfAny(new[] { '\\', '/' });
                string gameFolderName;
                string subPath;
                if (splitIndex > 0)
                {
                    gameFolderName = pathWithoutPrefix.Substring(0, splitIndex);
                    subPath = pathWithoutPrefix.Substring(splitIndex).TrimStart('\\', '/');
                }
                else
                {
                    gameFolderName = pathWithoutPrefix;
                    subPath = "";
                }
                string steamGamePath = FindSteamGameInstallPath(gameFolderName);
                if (!string.IsNullOrEmpty(steamGamePath))
                {
                    // On a match the whole path is rebuilt from the library location, so anything
                    // before the placeholder is dropped; with no match the path keeps the
                    // placeholder.
                    configPath = string.IsNullOrEmpty(subPath) ? steamGamePath : Path.Combine(steamGamePath, subPath);
                }
            }
            else
            {
                string steamPath = GetSteamInstallPath();
                if (!string.IsNullOrEmpty(steamPath))
                {
                    // Without a registry entry the placeholder stays in the path.
                    configPath = configPath.Replace(m_steamInstallPathPlaceholder, steamPath);
                }
            }
        }

        int steamUserdataPos = configPath.IndexOf(m_steamUserdataPlaceholder);
        if (steamUserdataPos >= 0)
        {
            string relativePath = configPath.Substring(steamUserdataPos + m_steamUserdataPlaceholder.Length).TrimStart('\\', '/');
            // A non-empty remainder lets the search prefer the account folder that already holds
            // that file.
            string resolved = FindActiveSteamUserdataDir(string.IsNullOrEmpty(relativePath) ? null : relativePath);
            if (resolved != null)
            {
                configPath = configPath.Replace(m_steamUserdataPlaceholder, resolved);
            }
        }
        
        // Runs last, so %VAR% parts anywhere in the path, including inside substituted text, are
        // expanded.
        return System.Environment.ExpandEnvironmentVariables(configPath);
    }

    // Reads the Steam install path from the registry (cached per session).
    private static string GetSteamInstallPath()
    {
        if (m_cachedSteamInstallPath != null)
        {
            return m_cachedSteamInstallPath;
        }

        string steamPath = "";
        try
        {
            // The native registry view is checked first, then the Wow6432Node view; registry
            // errors count as not found.
            steamPath = Registry.LocalMachine
                .OpenSubKey(@"SOFTWARE\Valve\Steam")?
                .GetValue("InstallPath")?
                .ToString() ?? "";
        }
        catch (Exception) { }

        if (string.IsNullOrEmpty(steamPath))
        {
            try
            {
                steamPath = Registry.LocalMachine
                    .OpenSubKey(@"SOFTWARE\Wow6432Node\Valve\Steam")?
                    .GetValue("InstallPath")?
                    .ToString() ?? "";
            }
            catch (Exception) { }
        }

        // Even an empty result is cached.
        m_cachedSteamInstallPath = steamPath;
        return steamPath;
    }

    // Searches all Steam library folders for the given game folder name.
    public static string FindSteamGameInstallPath(string gameFolderName)
    {
        try
        {
            List<string> libraryFolders = GetSteamLibraryFolders();
            foreach (string library in libraryFolders)
            {
                // Libraries are checked in list order, with the install folder first, so the first
                // library holding the game folder wins.
                string candidate = Path.Combine(library, "steamapps", "common", gameFolderName);
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
            return null;
        }
        catch
        {
            return null;
        }
    }

    // Returns all Steam library folders by reading libraryfolders.vdf (cached per session).
    private static List<string> GetSteamLibraryFolders()
    {
        if (m_cachedLibraryFolders != null)
        {
            return m_cachedLibraryFolders;
        }

        var folders = new List<string>();
        string steamPath = GetSteamInstallPath();

        if (string.IsNullOrEmpty(steamPath))
        {
            // Without a Steam path the empty list is cached, so later calls find no libraries and
            // do not retry.
            return m_cachedLibraryFolders = folders;
        }

        folders.Add(steamPath);

        string vdfPath = Path.Combine(steamPath, "steamapps", "libraryfolders.vdf");
        if (File.Exists(vdfPath))
        {
            foreach (string line in File.ReadAllLines(vdfPath))
            {
                // Matches lines made of two quoted strings, a key and its value. Only entries
                // whose key is "path" are used, and a path is added only if it exists and is not
                // already listed.
                var match = Regex.Match(line, @"""([^""]+)""\s+""([^""]*)""" );
                if (match.Success && match.Groups[1].Value == "path")
                {
                    string libPath = match.Groups[2].Value;
                    if (Directory.Exists(libPath) && !folders.Contains(libPath))
                    {
                        folders.Add(libPath);
                    }
                }
            }
        }

        return m_cachedLibraryFolders = folders;
    }

    // Finds the active (most recently written) Steam userdata directory.
    // If relativePath is non-null, prefers the directory that actually contains that file.
    public static string FindActiveSteamUserdataDir(string relativePath)
    {
        try
        {
            string steamPath    = GetSteamInstallPath();
            string userdataRoot = Path.Combine(steamPath, "userdata");

            if (!Directory.Exists(userdataRoot))
            {
                return null;
            }

            // Only directories whose names parse as a long are treated as accounts, ordered by
            // newest write time first.
            var accountDirs = Directory.GetDirectories(userdataRoot)
                .Where(d => long.TryParse(Path.GetFileName(d), out _))
                .Select(d => new DirectoryInfo(d))
                .OrderByDescending(d => d.LastWriteTime)
                .ToList();

            if (!string.IsNullOrEmpty(relativePath))
            {
                relativePath = relativePath.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);

                foreach (var dir in accountDirs)
                {
                    // The first account in that order that contains the file wins; if none has it,
                    // the newest account is used.
                    if (File.Exists(Path.Combine(dir.FullName, relativePath)))
                    {
                        return dir.FullName;
                    }
                }
            }

            // No account folder, or any error, gives null, which leaves the placeholder in place
            // for ResolveConfigPath.
            return accountDirs.Count > 0 ? accountDirs[0].FullName : null;
        }
        catch
        {
            return null;
        }
    }
}
