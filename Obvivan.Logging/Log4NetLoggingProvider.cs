/*
 * Adapts log4net to the ILoggingProvider contract. GetLogger asks log4net's LogManager for the
 * logger of the given type and wraps it in the private Log4NetLogger, whose methods each forward
 * straight to the matching ILog call with the same arguments. No filtering or formatting happens
 * here.
 */
using System;
using log4net;
using Obvivan.Logging.Interfaces;

namespace Obvivan.Logging
{
    /// <summary>
    /// Hands every log call to log4net, under the type's own logger.
    /// </summary>
    public class Log4NetLoggingProvider : ILoggingProvider
    {
        public ILogger GetLogger(Type type)
        {
            // A new wrapper is built on every call; only the log4net logger underneath is looked
            // up by type.
            return new Log4NetLogger(LogManager.GetLogger(type));
        }

        class Log4NetLogger : ILogger
        {
            private readonly ILog _log;

            public Log4NetLogger(ILog log)
            {
                _log = log;
            }

            public void DebugFormat(string format, params object[] args) { _log.DebugFormat(format, args); }

            public void InfoFormat(string format, params object[] args) { _log.InfoFormat(format, args); }

            public void WarnFormat(string format, params object[] args) { _log.WarnFormat(format, args); }

            public void ErrorFormat(string format, params object[] args) { _log.ErrorFormat(format, args); }

            public void FatalFormat(string format, params object[] args) { _log.FatalFormat(format, args); }

            public void Error(string message) { _log.Error(message); }

            public void Error(string message, Exception exception) { _log.Error(message, exception); }
        }
    }
}
