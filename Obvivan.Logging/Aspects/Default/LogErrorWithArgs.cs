using System;

namespace Obvivan.Logging.Aspects.Default
{
    /// <summary>
    /// Logs entry with its arguments and exit at Error.
    /// </summary>
    [Serializable]
    public class LogErrorWithArgs : GeneralLogginigAspect
    {
        public LogErrorWithArgs() : base(LogLevel.Error)
        {
        }
    }
}
