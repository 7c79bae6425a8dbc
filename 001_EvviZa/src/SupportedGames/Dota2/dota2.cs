/*
 * Dota 2 handler that forwards settings queries to one Dota2ConfigParser built from the
 * constructor's Game. Optimize and restore reach the parser only after a null game, an empty name
 * or config path, or (for optimizing) an empty profile name has been turned into false.
 */
using EvviZa.SupportedGames.Common;

namespace EvviZa.SupportedGames.Dota2
{
    public class Dota2 : BaseGameHandler
    {
        /// <summary>
        /// Holds the values read for the constructor's Game, and both settings methods return them.
        /// </summary>
        private readonly Dota2ConfigParser m_parser;

        public Dota2(Game game)
        {
            m_parser = new Dota2ConfigParser(game);
        }

        public override GameOptimizedSettings GetOptimizedSettings()
        {
            return m_parser.GetOptimizedSettings();
        }

        public override GameOptimizedSettings RefreshOptimizedSettingsFromFile()
        {
            return m_parser.RefreshOptimizedSettingsFromFile();
        }

        public override bool OptimizeGame(Game game)
        {
            if (game == null)
                return false;

            if (String.IsNullOrEmpty(game.Name))
                return false;

            if (String.IsNullOrEmpty(game.ConfigFilePath))
                return false;

            if (String.IsNullOrEmpty(game.OptimizedProfile))
                return false;

            return m_parser.OptimizeGameConfig(game);
        }

        /// <summary>
        /// Restoring needs no profile name, so the profile check is left out.
        /// </summary>
        public override bool RestoreGame(Game game)
        {
            if (game == null)
                return false;

            if (String.IsNullOrEmpty(game.Name))
                return false;

            if (String.IsNullOrEmpty(game.ConfigFilePath))
                return false;

            return m_parser.RestoreOriginalConfig(game);
        }
    }
}
