/*
 * Keeps one handler object per supported game, keyed by game name, and forwards optimize, restore
 * and settings requests to the matching one. Initialize must run after GamesConfig has loaded,
 * because it walks GamesConfig.Manager's supported names and builds a handler for each name that
 * CreateGameHandler recognizes. Names with no match get no handler, and requests for them return
 * false or null. Each Initialize call clears and rebuilds the handlers.
 */
using EvviZa.SupportedGames.Common;
using EvviZa.SupportedGames.Cyberpunk2077;
using EvviZa.SupportedGames.SplitFiction;
using EvviZa.SupportedGames.CounterStrike2;
using EvviZa.SupportedGames.Overwatch2;
using EvviZa.SupportedGames.StreetFighter6;
using EvviZa.SupportedGames.Dota2;
using System;
using System.Collections.Generic;

namespace EvviZa
{
    public class GamesModel 
    {
        public static GamesModel Manager => m_manager;

        public GamesModel()
        {
            m_gameHandlers = [];
        }

        public bool Initialize()
        {
            try
            {
                // Clear existing handlers before re-initializing
                m_gameHandlers.Clear();
                m_isInitialized = false;

                // Instantiate game handlers for all supported games
                foreach (var gameName in GamesConfig.Manager.SupportedGames())
                {
                    var game = GamesConfig.Manager.GetGameConfig(gameName);

                    if (game != null)
                    {
                        var handler = CreateGameHandler(gameName, game);

                        if (handler != null)
                        {
                            // The indexer replaces an existing entry, so a repeated name cannot
                            // throw here.
                            m_gameHandlers[gameName] = handler;
                        }
                    }
                }

                // Success does not depend on building any handler: if GamesConfig was not loaded,
                // SupportedGames returns an empty list, and this ends with zero handlers yet
                // returns true.
                m_isInitialized = true;
                return true;
            }
            catch
            {
                m_isInitialized = false;
                return false;
            }
        }

        private IGameHandler? CreateGameHandler(string gameName, Game game)
        {
            try
            {
                // Matching is exact and case-sensitive, so "Dota 2" gets a Dota2 handler while
                // "dota 2" gets null; both Overwatch names share one handler type.
                return gameName switch
                {
                    "Cyberpunk 2077" => new SupportedGames.Cyberpunk2077.Cyberpunk2077(game),
                    "Split Fiction" => new SupportedGames.SplitFiction.SplitFiction(game),
                    "Counter-Strike 2" => new SupportedGames.CounterStrike2.CounterStrike2(game),
                    "Overwatch® 2" or "Overwatch®" => new SupportedGames.Overwatch2.Overwatch2(game),
                    "Street Fighter™ 6" => new SupportedGames.StreetFighter6.StreetFighter6(game),
                    "Dota 2" => new SupportedGames.Dota2.Dota2(game),
                    _ => null,
                };
            }
            catch (Exception)
            {
                // A handler whose constructor throws is dropped, so that game simply has no
                // handler.
                return null;
            }
        }

        public bool OptimizeGame(Game? game)
        {
            if (!m_isInitialized)
            {
                return false;
            }

            if (game == null || string.IsNullOrEmpty(game.Name))
            {
                return false;
            }

            // The handler is chosen by game.Name and receives the same Game object to read its
            // file paths from.
            return m_gameHandlers.ContainsKey(game.Name) && m_gameHandlers[game.Name].OptimizeGame(game);
        }

        public bool RestoreGame(Game? game)
        {
            if (!m_isInitialized)
            {
                return false;
            }

            if (game == null || string.IsNullOrEmpty(game.Name))
            {
                return false;
            }

            return m_gameHandlers.ContainsKey(game.Name) && m_gameHandlers[game.Name].RestoreGame(game);
        }

        /// <summary>
        /// Returns null when not initialized, when the name is empty or when the game has no
        /// handler.
        /// </summary>
        public GameOptimizedSettings? GetOptimizedSettings(string gameName)
        {
            if (!m_isInitialized)
            {
                return null;
            }

            if (string.IsNullOrEmpty(gameName))
            {
                return null;
            }

            if (m_gameHandlers.ContainsKey(gameName))
            {
                return m_gameHandlers[gameName].GetOptimizedSettings();
            }

            return null;
        }

        public GameOptimizedSettings? RefreshOptimizedSettingsFromFile(string gameName)
        {
            if (!m_isInitialized)
            {
                return null;
            }

            if (string.IsNullOrEmpty(gameName))
            {
                return null;
            }

            if (m_gameHandlers.ContainsKey(gameName))
            {
                return m_gameHandlers[gameName].RefreshOptimizedSettingsFromFile();
            }

            return null;
        }

        public bool IsInitialized => m_isInitialized;

        /// <summary>
        /// Handlers keyed by the same game names that GamesConfig uses.
        /// </summary>
        private readonly Dictionary<string, IGameHandler> m_gameHandlers;
        private static GamesModel m_manager = new GamesModel();
        private bool m_isInitialized = false;

    }
}
