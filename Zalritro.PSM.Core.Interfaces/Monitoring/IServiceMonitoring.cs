/*
 * Monitoring contract exposing in-flight and last-received message counts, the last receive time,
 * and events for failures and receipts.
 */
using System;

namespace Zalritro.PSM.Core.Interfaces.Monitoring
{
    public interface IServiceMonitoring
    {
        int MessagesInProgressCount { get; }

        int LastMessageReceivedCount { get; }

        DateTime LastMessageReceivedDate { get; }

        event EventHandler<Exception> MessageHandlingFailed;

        event EventHandler<MessageReceivedEventArgs> OnMessageReceived;
    }
}
