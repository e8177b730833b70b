/*
 * Carries one record to send: a tracking Guid, an action name, a Timimg, and fields about the
 * round trip.
 */
using System;

namespace Zalritro.RemoteProcess.Sense.Interfaces.Models
{
    public class SendRequest
    {
        public Guid TrackId { get; set; }

        public string Action { get; set; }

        public Timimg Timimg { get; set; }

        public string RoundTripStatus { get; set; }

        public string RoundTripException { get; set; }

        /// <summary>
        /// These nullable result and time fields may be left null.
        /// </summary>
        public bool? RpcResult { get; set; }

        public long? RoundTripTime { get; set; }

        public long? HandlingTime { get; set; }
    }
}
