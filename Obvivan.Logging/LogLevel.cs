/*
 * Severity levels, lowest to highest, that choose which ILogger method is called.
 */
namespace Obvivan.Logging
{
    public enum LogLevel
    {
        Debug,

        Info,

        Warn,

        Error,

        Fatal
    }
}
