using System;
using System.Globalization;

namespace VallaNix.NLog
{
    /// <summary>
    /// One log line: its level, text and the time it was made.
    /// </summary>
    public struct LogEntry
    {
        public LogEntry(Level level, string message)
        {
            Level = level;
            Message = message;
            Time = DateTime.Now;
        }

        public Level Level { get; }

        public string Message { get; }

        public DateTime Time { get; }

        /// <summary>
        /// The entry as one line of text to keep, e.g. "2024-05-03T14:07:00 ERROR text".
        /// </summary>
        public string ToPersistent()
        {
            return Time.ToString("s", CultureInfo.InvariantCulture) + " " + Level + " " + Message;
        }
    }
}
