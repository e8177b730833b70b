using PostSharp.Patterns.Diagnostics;
using Zalritro.Messaging.RPC.Interfaces;
using System;
using System.Collections.Generic;


namespace Zalritro.PSM.Core.Extensions
{
    public static class TrackableExtensions
    {
        [Log]
        public static void CopyTo(this ITrackableHeader soruce, ITrackableHeader target)
        {
            target.TrackId = soruce.TrackId;
            soruce.Timing.CopyTo(target.Timing);
        }
        [Log]
        public static void CopyTo(this ITrackableTiming soruce, ITrackableTiming target)
        {
            target.RequestHandled = soruce.RequestHandled;
            target.RequestHandling = soruce.RequestHandling;
            target.RequestSent = soruce.RequestSent;
            target.ResponseRecieved = soruce.ResponseRecieved;
        }
    }
}
