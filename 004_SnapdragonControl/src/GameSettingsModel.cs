using System;
using System.Collections.Generic;
using System.Linq;
using EvviZa;
using EvviZa.SupportedGames.Common;

namespace SnapdragonControl
{
    /// <summary>
    /// Model for managing game settings optimization using the EvviZa library
    /// </summary>
    public class GameSettingsModel
    {
        /// <summary>
        /// Set only when the library's Initialize call succeeds in the Core.Initialized handler;
        /// until then every optimize and restore call returns false and refreshes only log a
        /// warning.
        /// </summary>
        private bool m_isInitialized = false;
        private List<string> m_supportedGames = new List<string>();
        private Dictionary<string, GameOptimizedSettings> m_gameOptimizationMap = new Dictionary<string, GameOptimizedSettings>();

        public GameSettingsModel()
        {
            // Initialize the game settings manager when the core is initialized
            Events.Core.Initialized += (o, e) =>
            {
                // This runs on Core.Initialized, not in the constructor, so the supported-game
                // list and the optimization map stay empty until the core has started.
                if (GameSettingsInterface.Manager.Initialize())
                {
                    m_isInitialized = true;
                    m_supportedGames = GameSettingsInterface.Manager.GetSupportedGames();
                    
                    // Pre-load optimization information for all supported games
                    foreach (var gameName in m_supportedGames)
                    {
                        var optimizationSettings = GameSettingsInterface.Manager.GetOptimizedSettings(gameName);
                        // Games that return null or an empty settings set are left out of the map,
                        // so later refreshes for them log "not found" and
                        // GetOptimizedSettingsForGame returns null for them.
                        if (optimizationSettings != null && optimizationSettings.Count > 0)
                        {
                            // Add throws on a duplicate key, so this relies on GetSupportedGames
                            // returning each name once and on the handler running only once.
                            m_gameOptimizationMap.Add(gameName, optimizationSettings);
                            // m_isInitialized is already true here, so the refresh is not skipped
                            // and replaces the preloaded entry with what is read from file.
                            RefreshOptimizedSettingsForGame(gameName);
                        }
                    }
                }
                else
                {
                    Logger.Get.Error("GameSettingsModel: GameSettingsInterface.Manager.Initialize() Failed");
                    m_isInitialized = false;
                }

                // Raised whether or not initialization succeeded, so listeners must check
                // IsInitialized rather than treat the event as success.
                Events.Controller.GameSettingsInitComplete?.Invoke(this, EventArgs.Empty);
            };
        }

        /// <summary>
        /// Check if the model is properly initialized
        /// </summary>
        /// <returns>True if initialized and ready to use</returns>
        public bool IsInitialized()
        {
            return m_isInitialized;
        }

        /// <summary>
        /// Get list of games that support optimization
        /// </summary>
        /// <returns>List of supported game names</returns>
        public List<string> GetSupportedGames()
        {
            // Returns the live list itself, so a caller that changes it changes this model's list.
            return m_supportedGames;
        }

        /// <summary>
        /// Get optimized settings for a specific game
        /// </summary>
        /// <param name="gameName">Name of the game</param>
        /// <returns>GameOptimizedSettings or null if not supported</returns>
        public GameOptimizedSettings GetOptimizedSettingsForGame(string gameName)
        {
            // TryGetValue throws on a null key, unlike OptimizeGame and RestoreGame, which reject
            // null names first.
            if (m_gameOptimizationMap.TryGetValue(gameName, out var settings))
            {
                return settings;
            }
            return null;
        }

        /// <summary>
        /// Apply optimized settings for a game
        /// </summary>
        /// <param name="gameName">Name of the game to optimize</param>
        /// <returns>True if optimization was successful</returns>
        public bool OptimizeGame(string gameName)
        {
            if (!m_isInitialized || string.IsNullOrEmpty(gameName))
            {
                return false;
            }

            bool success = GameSettingsInterface.Manager.OptimizeGame(gameName);
            
            if (success)
            {
                // Refresh the optimization map to reflect current state
                RefreshOptimizedSettingsForGame(gameName);
            }

            return success;
        }

        /// <summary>
        /// Restore settings for a game to original state
        /// </summary>
        /// <param name="gameName">Name of the game to restore</param>
        /// <returns>True if restore was successful</returns>
        public bool RestoreGame(string gameName)
        {
            if (!m_isInitialized || string.IsNullOrEmpty(gameName))
            {
                return false;
            }

            bool success = GameSettingsInterface.Manager.RestoreGame(gameName);
            
            if (success)
            {
                // Refresh the optimization map to reflect current state
                RefreshOptimizedSettingsForGame(gameName);
            }

            return success;
        }

        /// <summary>
        /// Refresh cached optimized settings for a specific game by reading them from file
        /// This ensures we get the latest changes that may have been made externally
        /// </summary>
        /// <param name="gameName">Name of the game to refresh</param>
        public void RefreshOptimizedSettingsForGame(string gameName)
        {
            if (!m_isInitialized)
            {
                Logger.Get.Warning($"RefreshOptimizedSettingsForGame: GameSettingsModel not initialized for game '{gameName}'");
                return;
            }

            if (string.IsNullOrEmpty(gameName))
            {
                Logger.Get.Warning("RefreshOptimizedSettingsForGame: gameName is null or empty");
                return;
            }

            // Read the latest settings from file
            var updatedSettings = GameSettingsInterface.Manager.RefreshOptimizedSettingsFromFile(gameName);
            
            // A null result leaves the cached entry untouched, so the map keeps the last good
            // settings after a read or parse failure.
            if (updatedSettings != null)
            {
                // Update the cached dictionary with the fresh settings from file
                if (m_gameOptimizationMap.ContainsKey(gameName))
                {
                    // Replace with fresh data from file
                    m_gameOptimizationMap[gameName] = updatedSettings;
                }
                else
                {
                    // The map only gains entries during initialization, so a game without
                    // preloaded settings can never be added here.
                    Logger.Get.Warning($"RefreshOptimizedSettingsForGame: Game '{gameName}' not found in optimization map - cannot update");
                }
            }
            else
            {
                Logger.Get.Warning($"RefreshOptimizedSettingsForGame: RefreshOptimizedSettingsFromFile returned NULL for '{gameName}' - this indicates a file access or parsing issue");
            }
        }
    }
}
