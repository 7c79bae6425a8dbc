/*
 * Loads a JSON file whose "data" key holds a list of game entries (name, optimized profile, config
 * file path), indexes the named entries by name, and can write a changed config path back to that
 * file. m_games and m_jsonContent share the same Game objects from one parse, and saving
 * serializes the whole m_jsonContent document. Until an Initialize call succeeds, the query
 * methods return empty, false or null results. Callers reach the shared instance through Manager.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EvviZa
{
    public class Game
    {
        [System.Text.Json.Serialization.JsonPropertyName("Name")]
        public string Name { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("OptimizedProfile")]
        public string OptimizedProfile { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("ConfigFilePath")]
        public string ConfigFilePath { get; set; }
    }

    /// <summary>
    /// Loads and store the supported game informations defined in a json file.
    /// </summary>
    public class GamesConfig
    {
        public static GamesConfig Manager => m_manager;

        public bool Initialize()
        {
            // The default path is computed only while no path is set, so a path given through
            // SetConfigPath is kept.
            if (string.IsNullOrEmpty(m_jsonFileSupportedGames))
            {
                //Json config file lives in the Config folder next to the executable.
                m_jsonFileSupportedGames = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", "Config", "SupportedGames.json");
            }

            return Initialize(m_jsonFileSupportedGames);
        }

        /// <summary>
        /// Reads the given file without storing its path, so SaveConfigToFile still writes to the
        /// path set by SetConfigPath or by the parameterless overload.
        /// </summary>
        public bool Initialize(string jsonFilePath)
        {
            try
            {
                if (!File.Exists(jsonFilePath))
                {
                    // A missing file returns before anything is cleared, so earlier loaded data
                    // and the initialized flag stay as they were.
                    return false;
                }

                // The old state is dropped first, so any failure after this point leaves empty
                // lookups and m_isInitialized false.
                m_games.Clear();
                m_supportedGames.Clear();
                m_jsonContent.Clear();
                m_isInitialized = false;

                using (StreamReader reader = new StreamReader(jsonFilePath))
                {
                    string fileContent = reader.ReadToEnd();

                    if (string.IsNullOrEmpty(fileContent))
                    {
                        return false;
                    }

                    // A literal null document becomes an empty dictionary, which then fails the
                    // "data" check below.
                    m_jsonContent = JsonConvert.DeserializeObject<Dictionary<string, List<Game>>>(fileContent) ?? [];

                    if (m_jsonContent == null || !m_jsonContent.ContainsKey("data"))
                    {
                        return false;
                    }

                    foreach (Game game in m_jsonContent["data"])
                    {
                        // Entries without a name are left out of the lookups but stay in
                        // m_jsonContent and are written back on save.
                        if (!string.IsNullOrEmpty(game.Name))
                        {
                            // Dictionary.Add throws on a duplicate name, which lands in the catch
                            // and fails the whole load.
                            m_games.Add(game.Name, game);
                            m_supportedGames.Add(game.Name);
                        }
                    }

                    m_isInitialized = true;
                    return true;
                }
            }
            catch (Exception) {
                m_isInitialized = false;
                return false;
            }
        }

        public void SetConfigPath(string configPath)
        {
            m_jsonFileSupportedGames = configPath;
        }

        public List<string> SupportedGames()
        {
            // Returns the internal list itself, so changes a caller makes to it alter this
            // object's list.
            if (!m_isInitialized)
                return new List<string>(); // Return empty list if not initialized

            return m_supportedGames;
        }

        public bool IsSupportedGame(string gameName)
        {
            if (!m_isInitialized)
                return false;

            return m_supportedGames.Contains(gameName);
        }

        public Game? GetGameConfig(string name)
        {
            if (!m_isInitialized)
                return null;

            if (!m_games.ContainsKey(name))
            {
                return null;
            }

            return m_games[name];
        }

        public bool IsInitialized => m_isInitialized;

        /// <summary>
        /// The in-memory path is changed before saving, so if the write fails the object holds the
        /// new path while the file keeps the old one.
        /// </summary>
        public bool UpdateGameConfigPath(string gameName, string newConfigPath)
        {
            try
            {
                if (!m_isInitialized || string.IsNullOrEmpty(gameName) || string.IsNullOrEmpty(newConfigPath))
                {
                    return false;
                }

                if (m_games.ContainsKey(gameName))
                {
                    m_games[gameName].ConfigFilePath = newConfigPath;

                    if (m_jsonContent.ContainsKey("data"))
                    {
                        var gameEntry = m_jsonContent["data"].FirstOrDefault(g => g.Name == gameName);
                        if (gameEntry != null)
                        {
                            gameEntry.ConfigFilePath = newConfigPath;
                        }
                    }

                    return SaveConfigToFile();
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool SaveConfigToFile()
        {
            try
            {
                // This is empty when Initialize(string) was the only load call and no path was
                // set.
                if (string.IsNullOrEmpty(m_jsonFileSupportedGames))
                {
                    return false;
                }

                string jsonContent = JsonConvert.SerializeObject(m_jsonContent, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(m_jsonFileSupportedGames, jsonContent);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Parsed file content keyed by top-level name; only "data" is read, but every key is
        /// written back on save.
        /// </summary>
        private Dictionary<string, List<Game>> m_jsonContent = [];
        private Dictionary<string, Game> m_games = [];
        private string m_jsonFileSupportedGames = "";
        private List<string> m_supportedGames = [];
       
        private static GamesConfig m_manager = new GamesConfig();
        private bool m_isInitialized = false;

    }
}
