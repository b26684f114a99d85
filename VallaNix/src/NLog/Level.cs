/*
 * Six log severities, numbered 0 to 5.
 */
namespace VallaNix.NLog
{
    public enum Level
    {
        TRACE = 0,
        INFO = 1,
        DEBUG = 2,
        WARN = 3,
        ERROR = 4,
        FATAL = 5
    }
}
