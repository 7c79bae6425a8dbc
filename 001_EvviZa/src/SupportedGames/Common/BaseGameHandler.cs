namespace EvviZa.SupportedGames.Common
{
    /// <summary>
    /// Base abstract class for game-specific handlers that provides common functionality
    /// and ensures consistent behavior across supported games (e.g., CS2, Cyberpunk 2077).
    /// 
    /// All concrete game handlers should inherit from this class and implement the abstract methods.
    /// </summary>
    public abstract class BaseGameHandler : IGameHandler
    {
        /// <summary>
        /// Optimizes the game configuration by merging user settings with optimized profile settings
        /// </summary>
        /// <param name="game">Game configuration to optimize</param>
        /// <returns>True if optimization was successful, false otherwise</returns>
        public abstract bool OptimizeGame(Game game);

        /// <summary>
        /// Restores the original game configuration from backup
        /// </summary>
        /// <param name="game">Game configuration to restore</param>
        /// <returns>True if restoration was successful, false otherwise</returns>
        public abstract bool RestoreGame(Game game);

        /// <summary>
        /// Gets the optimized settings for this game
        /// </summary>
        /// <returns>GameOptimizedSettings collection</returns>
        public abstract GameOptimizedSettings GetOptimizedSettings();

        /// <summary>
        /// Refreshes the optimized settings by re-reading from the game configuration file
        /// </summary>
        /// <returns>Refreshed GameOptimizedSettings</returns>
        public abstract GameOptimizedSettings RefreshOptimizedSettingsFromFile();

        // Note: IGameProfileParser interface provides the low-level parsing and configuration management
        // IGameHandler provides the high-level game management interface that the application uses
    }
}
