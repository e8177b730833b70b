using System;

namespace Zalritro.Messaging.RPC
{
    /// <summary>
    /// A header for RPC request/response
    /// </summary>
    [Serializable]
    public class RpcHeader : RpcHeaderBase
    {
        /// <summary>
        /// Timing is never null on a fresh header, so ToString and callers can use it directly.
        /// </summary>
        public RpcHeader()
        {
            Timing = new TimeTracker();
        }

        /// <summary>
        /// Used to track timings for service requests
        /// Client sets request sent time before sending request and response
        /// received after recieving the response
        /// Service sets RequestHandling and RequstHandled
        /// Host sets RequestHandling after recieving request and RequstHandled before
        /// sending response
        /// </summary>
        public new TimeTracker Timing
        {
            // Casts the stored timing, so assigning any other ITrackableTiming through the base
            // property makes this getter throw InvalidCastException.
            get { return (TimeTracker)base.Timing; }
            set { base.Timing = value; }
        }

        /// <summary>
        /// Property maintained for backward compatibility with RestClient.
        /// RestClient sends action along with the url e.g. Application/GetApplication
        /// </summary>
        public string Action { get; set; }

        public override string ToString()
        {
            // Doubled braces print literal braces around the nested timing text, e.g.
            // Timing={RequestSent=...}.
            return string.Format("TrackId={0}, Timing={{{1}}}, Action={2}", TrackId, Timing, Action);
        }
    }
}
