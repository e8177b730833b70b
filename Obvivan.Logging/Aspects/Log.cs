using System;

namespace Obvivan.Logging.Aspects
{
    /// <summary>
    /// Logs entry and exit at the default level, Debug.
    /// </summary>
    [Serializable]
    public class Log : GeneralLogginigAspect
    {
    }
}
