/*
 * Routes a format string and its arguments to the ILogger method that matches a LogLevel, so the
 * caller can pick the severity at runtime.
 */
using Obvivan.Logging.Interfaces;

namespace Obvivan.Logging.Aspects.Extensions
{
    public static class LoggerExtensions
    {
        public static void ByLevel(this ILogger logger, LogLevel level, string format, params object[] args)
        {
            switch (level)
            {
                case LogLevel.Fatal:
                    logger.FatalFormat(format, args);
                    break;
                case LogLevel.Error:
                    logger.ErrorFormat(format, args);
                    break;
                case LogLevel.Warn:
                    logger.WarnFormat(format, args);
                    break;
                case LogLevel.Info:
                    logger.InfoFormat(format, args);
                    break;
                // Debug and any value outside the named levels both go to DebugFormat.
                default:
                    logger.DebugFormat(format, args);
                    break;
            }
        }
    }
}
