using VallaNix.NLog;
using Android.Content;

namespace VallaNix
{
    public class V7AppActivityBase : Android.Support.V7.App.AppCompatActivity
    {
        /// <summary>
        /// Returns false instead of throwing when Window or DecorView is null.
        /// </summary>
        public bool IsShown => Window?.DecorView?.IsShown == true;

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
            // Logs at ERROR level. ex must not be null; its message and stack trace are added to
            // the text before args are applied.
            Utils.Log(Level.ERROR, message + " " + ex.Message + " " + ex.StackTrace + " ", args);
        }
    }
}
