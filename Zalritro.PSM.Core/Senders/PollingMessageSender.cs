/*
 * Wraps another IMessageSender and hands each send to Poller.Do, so one request can lead to
 * repeated calls to the inner sender. A response counts as done only when its Status is Succeed.
 * The constructor checks its arguments first. Both send methods follow the same pattern and pass
 * Timeout, TimeToWait and the caller's token to Poller.Do.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Zalritro.PSM.Core.Interfaces;
using System.Threading;
using Zalritro.PSM.Core.Utility;

namespace Zalritro.PSM.Core.Senders
{
    public class PollingMessageSender<T> : MessagePoolingSenderBase<T>
    {
        [Tracer]
        public PollingMessageSender(IMessageSender<T> innerSender, TimeSpan timeout, TimeSpan timeToWait)
        {
            try
            {
                if (innerSender == null)
                    throw new ArgumentNullException("innerSender", "value can't be null");
                // Equal values pass this check; for example, a timeout of 5s with a timeToWait of
                // 10s throws.
                if (timeout < timeToWait)
                    throw new ValidationException("Timeout less than timetoWait");
                // The inner sender is kept in InnerMessageSender, which both send methods call for
                // each attempt.
                InnerMessageSender = innerSender;
                Timeout = timeout;
                TimeToWait = timeToWait;
            }
            catch (Exception)
            {

                // `throw;` rethrows the same exception and keeps its original stack trace.
                throw;
            }
            
        }
        
        TimeSpan timeout;
        /// <summary>
        /// Passed to Poller.Do as its time limit argument on every send.
        /// </summary>
        public TimeSpan Timeout { [Tracer] get { return timeout; } [Tracer] set { timeout = value; } }
        TimeSpan timeToWait;
        public TimeSpan TimeToWait { [Tracer] get { return timeToWait; } [Tracer] set { timeToWait = value; } }

        [Tracer]
        public async override Task<SendMessageResponse> SendMessageAsync(SendMessageRequest<T> message, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Poller.Do keeps calling the delegate until it reports IsSuccess or the time limit
                // passes, pausing TimeToWait between tries; the caller's token is also passed in.
                return await Poller.Do(async timeoutToken =>
                {
                    // The inner call gets the token supplied by Poller.Do, not the caller's token
                    // directly.
                    var resp = await this.InnerMessageSender.SendMessageAsync(message, timeoutToken);
                    // Any status other than Succeed gives IsSuccess false, but the response is
                    // still returned in Result.
                    if (resp.Status == MessageProcessingStatus.Succeed)
                        return new DoResult<SendMessageResponse>() { Result = resp, IsSuccess = true };
                    else
                        return new DoResult<SendMessageResponse>() { Result = resp, IsSuccess = false };
  
                }, this.Timeout, this.TimeToWait, cancellationToken);
            }
            catch (Exception)
            {

                throw;
            }
        }

        [Tracer]
        public async override Task<SendMessageResponse> SendExceptionAsync(SendExceptionRequest message, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                return await Poller.Do(async timeoutToken =>
                {
                    // Exception requests use the same success rule and the same poller settings as
                    // ordinary messages.
                    var resp = await this.InnerMessageSender.SendExceptionAsync(message, timeoutToken);
                    if (resp.Status == MessageProcessingStatus.Succeed)
                        return new DoResult<SendMessageResponse>() { Result = resp, IsSuccess = true };
                    else
                        return new DoResult<SendMessageResponse>() { Result = resp, IsSuccess = false };
                }, this.Timeout, this.TimeToWait, cancellationToken);
            }
            catch (Exception)
            {

                throw;
            }
        }

    }
}
