/*
 * Gives callers one entry point for game support. Initialize loads the games config and then
 * builds the per-game handlers, in that order because GamesModel reads its game list from
 * GamesConfig. Until that succeeds, every other call returns an empty, false or null result. Each
 * per-game call checks the name against the config before passing it to GamesModel.
 */
using EvviZa.SupportedGames.Common;
using System.Collections.Generic;

namespace EvviZa
{
    public class GameSettingsInterface
    {
        public static GameSettingsInterface Manager => m_manager;

        private GameSettingsInterface() { }

        public bool Initialize()
        {
            // A success is cached, but a failure leaves the flag false so the next call retries
            // both steps.
            if (m_isInitialized)
                return true; // Already initialized

            if (!GamesConfig.Manager.Initialize())
                return false;

            if (!GamesModel.Manager.Initialize())
                return false;

            m_isInitialized = true;
            return true;
        }

        public List<string> GetSupportedGames()
        {
            if (!m_isInitialized)
            {
                return new List<string>();
            }

            return GamesConfig.Manager.SupportedGames();
        }

        public bool OptimizeGame(string game)
        {
            if (!m_isInitialized)
            {
                return false;
            }

            // The && short-circuits, so GamesModel only receives a Game for a supported name.
            return GamesConfig.Manager.IsSupportedGame(game) && GamesModel.Manager.OptimizeGame(GamesConfig.Manager.GetGameConfig(game));
        }

        public bool RestoreGame(string game)
        {
            if (!m_isInitialized)
            {
                return false;
            }

            return GamesConfig.Manager.IsSupportedGame(game) && GamesModel.Manager.RestoreGame(GamesConfig.Manager.GetGameConfig(game));
        }

        public GameOptimizedSettings GetOptimizedSettings(string game)
        {
            if (m_isInitialized && GamesConfig.Manager.IsSupportedGame(game))
            {
                return GamesModel.Manager.GetOptimizedSettings(game);
            }
            // Returned both before Initialize and for a name not in the config.
            return new GameOptimizedSettings();
        }

        public GameOptimizedSettings? RefreshOptimizedSettingsFromFile(string game)
        {
            if (!m_isInitialized)
            {
                return null;
            }

            if (GamesConfig.Manager.IsSupportedGame(game))
            {
                return GamesModel.Manager.RefreshOptimizedSettingsFromFile(game);
            }
            return null;
        }

        public bool IsInitialized => m_isInitialized;

        private static GameSettingsInterface m_manager = new GameSettingsInterface();
        private bool m_isInitialized = false;
    }
}
