using System;
using System.IO;
using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Sets up NLog to write the app's log into one file a day, Log_yyyy-MM-dd.log, in the app's
    /// personal folder, where LogsActivity lists, mails and clears them.
    /// </summary>
    public static class NLogManager
    {
        private static readonly global::NLog.Logger logger = global::NLog.LogManager.GetLogger("VallaNix");

        public static void Init()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var fileTarget = new global::NLog.Targets.FileTarget("logfile")
            {
                FileName = Path.Combine(folder, "Log_${date:format=yyyy-MM-dd}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${message}",
            };
            var config = new global::NLog.Config.LoggingConfiguration();
            config.AddRule(global::NLog.LogLevel.Trace, global::NLog.LogLevel.Fatal, fileTarget);
            global::NLog.LogManager.Configuration = config;
        }

        /// <summary>
        /// Writes the text as it is; nothing is written before Init.
        /// </summary>
        internal static void Write(Level level, string text)
        {
            logger.Log(ToLogLevel(level), text);
        }

        private static global::NLog.LogLevel ToLogLevel(Level level)
        {
            switch (level)
            {
                case Level.TRACE: return global::NLog.LogLevel.Trace;
                case Level.DEBUG: return global::NLog.LogLevel.Debug;
                case Level.INFO: return global::NLog.LogLevel.Info;
                case Level.WARN: return global::NLog.LogLevel.Warn;
                case Level.ERROR: return global::NLog.LogLevel.Error;
                default: return global::NLog.LogLevel.Fatal;
            }
        }
    }
}
