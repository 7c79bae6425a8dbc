/*
 * Overwatch 2 handler that sends each call to one Overwatch2Parser built from the constructor's
 * Game. Before optimizing or restoring, a null game or an empty name or config path returns false,
 * and optimizing also returns false for an empty profile name.
 */
using EvviZa.SupportedGames.Common;

namespace EvviZa.SupportedGames.Overwatch2
{
    public class Overwatch2 : BaseGameHandler
    {
        /// <summary>
        /// Built once, so later settings queries read the same parser state.
        /// </summary>
        private readonly Overwatch2Parser m_parser;

        public Overwatch2(Game game)
        {
            m_parser = new Overwatch2Parser(game);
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

            // This extra check is what separates optimizing from RestoreGame.
            if (String.IsNullOrEmpty(game.OptimizedProfile))
                return false;

            return m_parser.OptimizeGameConfig(game);
        }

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
