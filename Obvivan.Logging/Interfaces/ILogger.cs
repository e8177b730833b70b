/*
 * Declares the logging contract: a logger with one format-style method per level plus two Error
 * overloads that take a message, with or without an exception, and a provider that returns the
 * logger for a given type.
 */
using System;

namespace Obvivan.Logging.Interfaces
{
    public interface ILogger
    {
        void DebugFormat(string format, params object[] args);

        void InfoFormat(string format, params object[] args);

        void WarnFormat(string format, params object[] args);

        void ErrorFormat(string format, params object[] args);

        void FatalFormat(string format, params object[] args);

        void Error(string message);

        void Error(string message, Exception exception);
    }

    /// <summary>
    /// Gives each type its own logger.
    /// </summary>
    public interface ILoggingProvider
    {
        ILogger GetLogger(Type type);
    }
}
