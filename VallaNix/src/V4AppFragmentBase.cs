using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Base of the app's support fragments; the fragment counterpart of V7AppActivityBase.
    /// </summary>
    public class V4AppFragmentBase : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Dispatches a log message with the given log level.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="message">The message text.</param>
        /// <param name="args">The message arguments.</param>
        public void Log(Level level, string message, params object[] args)
        {
            Utils.Log(level, message, args);
        }

        public void Log(System.Exception ex, string message, params object[] args)
        {
            // Logs at ERROR level, with the exception's message and stack trace added to the text
            // before args are applied, as V7AppActivityBase does.
            Utils.Log(Level.ERROR, message + " " + ex.Message + " " + ex.StackTrace + " ", args);
        }
    }
}
