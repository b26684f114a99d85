namespace VallaNix.NLog
{
    /// <summary>
    /// Writes log entries, such as those made from backend problems, into the app's log.
    /// </summary>
    public class RealmLogEntryHandler
    {
        public void WriteLog(LogEntry entry)
        {
            Utils.Log(entry.Level, entry.Message);
        }
    }
}
