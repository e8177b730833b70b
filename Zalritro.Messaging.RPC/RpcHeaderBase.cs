/*
 * Base header holding a tracking id and an interface-typed timing record.
 */
using System;

namespace Zalritro.Messaging.RPC
{
    public abstract class RpcHeaderBase : Interfaces.ITrackableHeader
    {
        public Interfaces.ITrackableTiming Timing { get; set; }

        public Guid TrackId { get; set; }
    }
}
