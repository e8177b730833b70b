using System;
using Obvivan.Logging;

namespace Zalritro.PSM.Core.Senders
{
    /// <summary>
    /// Traces entry, exit and time taken at Debug.
    /// </summary>
    [Serializable]
    public class Tracer : GeneralLogginigAspect
    {
        public Tracer() : base(LogLevel.Debug)
        {
        }
    }
}
