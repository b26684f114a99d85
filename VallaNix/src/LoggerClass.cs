using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Base of the classes that write to the app's log.
    /// </summary>
    public class LoggerClass
    {
        /// <summary>
        /// Dispatches a log message with the given log level.
        /// </summary>
        public void Log(Level level, string message, params object[] args)
        {
            Utils.Log(level, message, args);
        }
    }
}
