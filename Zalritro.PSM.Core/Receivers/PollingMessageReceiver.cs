using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Utility;

namespace Zalritro.PSM.Core.Receivers
{
    /// <summary>
    /// A receiver which polls the innerReceiver in a specified interval
    /// </summary>
    public class PollingMessageReceiver<T> : MessagePoolingReceiverBase<T>
    {
        /// <summary>
        /// Timeout
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Time to wait between checks of the queue
        /// </summary>
        public TimeSpan TimeToWait { get; set; }
        
        /// <summary>
        /// ctor
        /// </summary>
        public PollingMessageReceiver(IMessageReceiver<T> innerReceiver, TimeSpan timeout, TimeSpan timeToWait)
        {
            // The inner receiver must be set before any polling, because every operation delegates
            // to it.
            if (innerReceiver == null)
                throw new ArgumentNullException("innerReceiver", "value can't be null");
            // Rejects a poll interval longer than the overall timeout; equal values pass, which
            // leaves room for only one wait before the timeout. For example, a 30 s timeout with a
            // 5 s wait is accepted, but a 5 s timeout with a 30 s wait throws.
            if (timeout < timeToWait)
                throw new ValidationException("Timeout less than timetoWait");
            InnerMessageReceiver = innerReceiver;
            Timeout = timeout;
            TimeToWait = timeToWait;
        }

        /// <summary>
        /// Gets a message from the queue
        /// </summary>
        /// <param name="request">The get message request</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public override async Task<GetMessageResponse<T>> GetMessageAsync(GetMessageRequest request, CancellationToken cancellationToken = new CancellationToken())
        {
            // Poller.Do hands the lambda its own timeoutToken, and that token, not the caller's
            // cancellationToken, is what reaches the inner receiver. The caller's token goes to
            // Poller.Do separately.
            return await
               Poller.Do<GetMessageResponse<T>>(async timeoutToken => { var r = await InnerMessageReceiver.GetMessageAsync(request, timeoutToken); return new DoResult<GetMessageResponse<T>>() { Result = r, IsSuccess = r != null }; }, Timeout, TimeToWait, cancellationToken);
        }

        /// <summary>
        /// Gets messages from the queue
        /// </summary>
        /// <param name="request">The get messages request</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public override async Task<List<GetMessageResponse<T>>> GetMessagesAsync(GetMessagesRequest request, CancellationToken cancellationToken = new CancellationToken())
        {
            return await
               Poller.Do<List<GetMessageResponse<T>>>(async timeoutToken => { var r = await InnerMessageReceiver.GetMessagesAsync(request, timeoutToken); return new DoResult<List<GetMessageResponse<T>>>() { Result = r, IsSuccess = r != null && r.Count > 0 }; }, Timeout, TimeToWait, cancellationToken);
        }

        /// <summary>
        /// Deletes a message from the queue
        /// </summary>
        /// <param name="request">The DeleteMessageRequest</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public override async Task DeleteMessageAsync(DeleteMessageRequest request, CancellationToken cancellationToken = new CancellationToken())
        {
            // The Timeout and TimeToWait properties are read on each call, so changing them after
            // construction affects later calls. Setters skip the constructor's check that timeout
            // is not less than timeToWait.
            await
               Poller.Do(async timeoutToken => await InnerMessageReceiver.DeleteMessageAsync(request, timeoutToken), Timeout, TimeToWait, cancellationToken);
        }
        /// <summary>
        /// Restores a message to the queue
        /// </summary>
        /// <param name="request">The RestoreMessageRequest</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public override async Task RestoreMessageAsync(RestoreMessageRequest request, CancellationToken cancellationToken = new CancellationToken())
        {
            // A restore is polled the same way as a delete, against the same Timeout and
            // TimeToWait.
            await
               Poller.Do(async timeoutToken => await InnerMessageReceiver.RestoreMessageAsync(request, timeoutToken), Timeout, TimeToWait, cancellationToken);
        }
    }
}
