namespace EvviZa
{
    // Static logging gateway for the EvviZa assembly.
    // Classes obtain per-class tagged loggers via GetLogger().
    public static class GameSettingsLog
    {
        /// <summary>
        /// Null until Set is called; every TaggedLogger reads this field per call, so loggers
        /// created earlier pick up a later Set.
        /// </summary>
        private static ILogger m_logger = null;

        // Registers the logger that all tagged loggers forward to.
        public static void Set(ILogger logger) => m_logger = logger;

        public static ILogger Logger => m_logger;

        // Returns a tagged logger for the specified module/class name.
        public static TaggedLogger GetLogger(string moduleName) => new TaggedLogger(moduleName);

        // Per-module logger that silently discards all messages when no ILogger is registered.
        public sealed class TaggedLogger
        {
            private readonly string m_tag;

            /// <summary>
            /// Only GetLogger creates instances, so every tag forwards to the shared static logger.
            /// </summary>
            internal TaggedLogger(string moduleName) => m_tag = moduleName;

            public void Debug(string format, params object[] args)   => m_logger?.Debug(m_tag, format, args);
            public void Info(string format, params object[] args)    => m_logger?.Info(m_tag, format, args);
            public void Warning(string format, params object[] args) => m_logger?.Warning(m_tag, format, args);
            public void Error(string format, params object[] args)   => m_logger?.Error(m_tag, format, args);
        }
    }
}
