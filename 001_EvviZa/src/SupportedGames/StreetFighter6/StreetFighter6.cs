using EvviZa;
using EvviZa.SupportedGames.Common;

namespace EvviZa.SupportedGames.StreetFighter6
{
    /// <summary>
    /// Street Fighter 6 game handler implementing optimization and restoration operations.
    /// </summary>
    public class StreetFighter6 : BaseGameHandler
    {
        /// <summary>
        /// A parser instance is created per handler, so the parsed settings state is per game
        /// handler.
        /// </summary>
        private readonly StreetFighter6Parser m_parser;

        /// <summary>
        /// Constructing the handler reads the metadata, user and profile files through the parser.
        /// GamesModel catches any exception thrown here.
        /// </summary>
        public StreetFighter6(Game game)
        {
            m_parser = new StreetFighter6Parser(game);
        }

        public override GameOptimizedSettings GetOptimizedSettings() => m_parser.GetOptimizedSettings();

        public override GameOptimizedSettings RefreshOptimizedSettingsFromFile() =>
            m_parser.RefreshOptimizedSettingsFromFile();

        /// <summary>
        /// Applies Street Fighter 6 specific optimizations.
        /// </summary>
        /// <param name="game">Game configuration containing file paths and settings.</param>
        public override bool OptimizeGame(Game? game)
        {
            // Guards against incomplete Game entries before the parser builds paths from these
            // fields.
            if (game == null) return false;
            if (string.IsNullOrEmpty(game.Name)) return false;
            if (string.IsNullOrEmpty(game.ConfigFilePath)) return false;
            if (string.IsNullOrEmpty(game.OptimizedProfile)) return false;

            return m_parser.OptimizeGameConfig(game);
        }

        /// <summary>
        /// Applies Street Fighter 6 specific restoration.
        /// </summary>
        /// <param name="game">Game configuration containing file paths and settings.</param>
        public override bool RestoreGame(Game? game)
        {
            // Restore does not need OptimizedProfile, because it only works from the backup of
            // ConfigFilePath.
            if (game == null) return false;
            if (string.IsNullOrEmpty(game.Name)) return false;
            if (string.IsNullOrEmpty(game.ConfigFilePath)) return false;

            return m_parser.RestoreOriginalConfig(game);
        }
    }
}
