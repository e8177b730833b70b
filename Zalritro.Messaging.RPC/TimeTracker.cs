/*
 * Records the four timestamps of one RPC round trip and formats them for logging; each RpcHeader
 * creates one.
 */
using System;

namespace Zalritro.Messaging.RPC
{
    [Serializable]
    public class TimeTracker : Interfaces.ITrackableTiming
    {
        public TimeTracker()
        {
            // DateTime.MinValue marks a stage that has not been reached yet.
            RequestSent = DateTime.MinValue;
            RequestHandling = DateTime.MinValue;
            RequestHandled = DateTime.MinValue;
            ResponseRecieved = DateTime.MinValue;
        }

        public DateTime RequestSent { get; set; }

        public DateTime RequestHandling { get; set; }

        public DateTime RequestHandled { get; set; }

        public DateTime ResponseRecieved { get; set; }

        public override string ToString()
        {
            return string.Format("RequestSent={0}, RequestHandling={1}, RequestHandled={2}, ResponseRecieved={3}", DateTimeToString(RequestSent), DateTimeToString(RequestHandling), DateTimeToString(RequestHandled), DateTimeToString(ResponseRecieved));
        }

        private string DateTimeToString(DateTime date)
        {
            // Month first, 24-hour clock, millisecond precision; the "/" and ":" follow the
            // current culture's separators, and unset stamps print as the MinValue date at
            // midnight.
            return date.ToString("MM/dd/yyyy HH:mm:ss.fff");
        }
    }
}
