using EvviZa.SupportedGames.Common;

namespace EvviZa.SupportedGames.CounterStrike2
{
    /// <summary>
    /// Main handler class for Counter-Strike 2
    /// </summary>
    public class CounterStrike2 : BaseGameHandler
    {
        /// <summary>
        /// Created once per handler, so its optimized settings persist between calls.
        /// </summary>
        private readonly CS2ConfigParser m_parser;
        
        /// <summary>
        /// Constructor - initializes the parser with game configuration
        /// </summary>
        public CounterStrike2(Game game)
        {
            m_parser = new CS2ConfigParser(game);
        }
        
        // IGameHandler Implementation
        
        /// <summary>
        /// Gets optimized settings from the parser
        /// </summary>
        public override GameOptimizedSettings GetOptimizedSettings()
        {
            return m_parser.GetOptimizedSettings();
        }
        
        /// <summary>
        /// Refreshes optimized settings from file via parser
        /// </summary>
        public override GameOptimizedSettings RefreshOptimizedSettingsFromFile()
        {
            return m_parser.RefreshOptimizedSettingsFromFile();
        }
        
        /// <summary>
        /// Optimizes the game configuration
        /// </summary>
        public override bool OptimizeGame(Game game)
        {
            // Validate inputs
            if (game == null)
            {
                // Requests that fail validation return false without reaching the parser, so no
                // backup is created for them.
                return false;
            }
            
            if (string.IsNullOrEmpty(game.Name))
            {
                return false;
            }
            
            if (string.IsNullOrEmpty(game.ConfigFilePath))
            {
                return false;
            }
            
            if (string.IsNullOrEmpty(game.OptimizedProfile))
            {
                return false;
            }
            
            return m_parser.OptimizeGameConfig(game);
        }
        
        /// <summary>
        /// Restores the original game configuration
        /// </summary>
        public override bool RestoreGame(Game game)
        {
            if (game == null)
            {
                return false;
            }
            
            if (string.IsNullOrEmpty(game.Name))
            {
                return false;
            }
            
            if (string.IsNullOrEmpty(game.ConfigFilePath))
            {
                return false;
            }
            
            // The optimized profile is not checked here, because restoring uses only the backup.
            return m_parser.RestoreOriginalConfig(game);
        }
    }
}
