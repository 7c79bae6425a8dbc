using EvviZa;
using EvviZa.SupportedGames.Common;

namespace EvviZa.SupportedGames.SplitFiction
{
    /// <summary>
    /// Split Fiction game handler implementing optimization and restoration operations.
    /// </summary>
    public class SplitFiction : BaseGameHandler
    {
        /// <summary>
        /// One parser per handler. It holds this game's parsed settings state.
        /// </summary>
        private readonly SplitFictionParser m_parser;

        /// <summary>
        /// Parsing starts in the parser's constructor, so file errors can surface when the handler
        /// is created.
        /// </summary>
        public SplitFiction(Game game)
        {
            m_parser = new SplitFictionParser(game);
        }

        public override GameOptimizedSettings GetOptimizedSettings() => m_parser.GetOptimizedSettings();

        public override GameOptimizedSettings RefreshOptimizedSettingsFromFile() =>
            m_parser.RefreshOptimizedSettingsFromFile();

        /// <summary>
        /// Applies Split Fiction specific optimizations.
        /// </summary>
        /// <param name="game">Game configuration containing file paths and settings.</param>
        public override bool OptimizeGame(Game? game)
        {
            // Rejects incomplete Game entries before any file is touched.
            if (game == null) return false;
            if (string.IsNullOrEmpty(game.Name)) return false;
            if (string.IsNullOrEmpty(game.ConfigFilePath)) return false;
            if (string.IsNullOrEmpty(game.OptimizedProfile)) return false;

            return m_parser.OptimizeGameConfig(game);
        }

        /// <summary>
        /// Applies Split Fiction specific restoration.
        /// </summary>
        /// <param name="game">Game configuration containing file paths and settings.</param>
        public override bool RestoreGame(Game? game)
        {
            // OptimizedProfile is not needed here, because restoring works only from the config
            // path and its backup.
            if (game == null) return false;
            if (string.IsNullOrEmpty(game.Name)) return false;
            if (string.IsNullOrEmpty(game.ConfigFilePath)) return false;

            return m_parser.RestoreOriginalConfig(game);
        }
    }
}
