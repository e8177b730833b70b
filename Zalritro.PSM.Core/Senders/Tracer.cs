using System;
using Obvivan.Logging;

namespace OnMethodBoundaryAspect_s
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
