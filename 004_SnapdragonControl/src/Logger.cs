using System;
using System.Diagnostics;
using System.Globalization;

namespace SnapdragonControl
{
    /// <summary>
    /// The app's log. Callers pass either a finished line or a format with its arguments. Lines go
    /// to the native core service's logger once the app has handed it over (UseNativeLogger), and
    /// to the .NET trace before that, so code also runs where the native core is absent.
    /// </summary>
    public sealed class Logger
    {
        private const string Tag = "SnapdragonControl";

        public static Logger Get { get; } = new Logger();

        private CoreInterface.Logger m_nativeLogger;

        private Logger()
        {
        }

        public void UseNativeLogger(CoreInterface.Logger nativeLogger)
        {
            m_nativeLogger = nativeLogger;
        }

        public void Debug(string format, params object[] args) => Write("DEBUG", Format(format, args), (logger, line) => logger.LogD(Tag, line));
        public void Info(string format, params object[] args) => Write("INFO", Format(format, args), (logger, line) => logger.LogI(Tag, line));
        public void Warning(string format, params object[] args) => Write("WARNING", Format(format, args), (logger, line) => logger.LogW(Tag, line));
        public void Error(string format, params object[] args) => Write("ERROR", Format(format, args), (logger, line) => logger.LogE(Tag, line));

        /// <summary>
        /// A line without arguments is taken as it is, so braces in a finished line are kept.
        /// </summary>
        private static string Format(string format, object[] args) =>
            args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);

        private void Write(string level, string line, Action<CoreInterface.Logger, string> toNative)
        {
            var nativeLogger = m_nativeLogger;
            if (nativeLogger != null)
            {
                try
                {
                    toNative(nativeLogger, line);
                    return;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("The native logger failed: " + ex.Message, Tag);
                }
            }
            Trace.WriteLine(level + ": " + line, Tag);
        }
    }
}
