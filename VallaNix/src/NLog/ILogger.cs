/*
 * A logger with one method per severity, each taking a text and a params array of arguments.
 */
namespace VallaNix.NLog
{
    public interface ILogger
    {
        void Trace(string text, params object[]  args);

        void Debug(string text, params object[] args);

        void Info(string text, params object[] args);

        void Warn(string text, params object[] args);

        void Error(string text, params object[] args);

        void Fatal(string text, params object[] args);
    }
}
