using System;
using Obvivan.Logging;

namespace Zalritro.Messaging.RPC.Extensions.AdvicesContainers
{
    /// <summary>
    /// Logs entry, exit and time taken at Debug.
    /// </summary>
    [Serializable]
    public class MethodDebugTime : GeneralLogginigAspect
    {
        public MethodDebugTime() : base(LogLevel.Debug)
        {
        }
    }
}
