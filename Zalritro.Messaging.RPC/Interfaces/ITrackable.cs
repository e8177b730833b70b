using System;

namespace Zalritro.Messaging.RPC.Interfaces
{
    /// <summary>
    /// A message whose header carries its tracking id and timings.
    /// </summary>
    public interface ITrackable
    {
        ITrackableHeader Header { get; set; }
    }

    public interface ITrackableHeader
    {
        Guid TrackId { get; set; }

        ITrackableTiming Timing { get; set; }
    }

    public interface ITrackableTiming
    {
        DateTime RequestSent { get; set; }

        DateTime RequestHandling { get; set; }

        DateTime RequestHandled { get; set; }

        DateTime ResponseRecieved { get; set; }
    }

    /// <summary>
    /// A reply that is not yet Completed sends its request back to the queue.
    /// </summary>
    public interface ICompletable
    {
        bool Completed { get; }
    }
}
