/*
 * Adapts Cyberpunk 2077 to BaseGameHandler by forwarding each call to one Cyberpunk2077Parser,
 * built from the constructor's Game. Optimize and restore first turn a null game or an empty name,
 * config path or profile name into false before the parser is reached.
 */
using EvviZa.SupportedGames.Common;
using System;

namespace EvviZa.SupportedGames.Cyberpunk2077
{
    public class Cyberpunk2077 : BaseGameHandler
    {
        /// <summary>
        /// Created once per handler, so both settings methods report whatever this parser loaded
        /// for the constructor's game.
        /// </summary>
        private readonly Cyberpunk2077Parser m_parser;

        public Cyberpunk2077(Game game)
        {
            m_parser = new Cyberpunk2077Parser(game);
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

            // Only optimizing needs a profile name; RestoreGame skips this check and goes straight
            // to the parser's restore.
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
