/*
 * Copies tracking data between trackable headers. The header copy sets the target's TrackId and
 * then copies the four timing stamps into the target's existing Timing object. Both methods carry
 * PostSharp's Log attribute.
 */
using PostSharp.Patterns.Diagnostics;
using Zalritro.Messaging.RPC.Interfaces;
using System;
using System.Collections.Generic;


namespace Zalritro.PSM.Core.Extensions
{
    public static class TrackableExtensions
    {
        [Log]
        public static void CopyTo(this ITrackableHeader source, ITrackableHeader target)
        {
            target.TrackId = source.TrackId;
            // This copies into target.Timing rather than replacing it, so both Timing objects must
            // already exist and remain separate objects.
            source.Timing.CopyTo(target.Timing);
        }
        [Log]
        public static void CopyTo(this ITrackableTiming source, ITrackableTiming target)
        {
            target.RequestHandled = source.RequestHandled;
            target.RequestHandling = source.RequestHandling;
            target.RequestSent = source.RequestSent;
            target.ResponseRecieved = source.ResponseRecieved;
        }
    }
}
