/*
 * Retries an asynchronous operation until it succeeds or the time limit or caller's token stops
 * it, pausing a fixed interval between attempts. Both overloads share one loop, and one
 * cancellation source drives each attempt, the pause and the loop test. Only the latest attempt's
 * exception decides whether the call ends by throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PostSharp.Patterns.Diagnostics;
using Zalritro.Messaging.RPC.Extensions.AdvicesContainers;

namespace Zalritro.PSM.Core.Utility
{
    public class Poller
    {
        [MethodDebugTime]
        public static async Task Do(Func<CancellationToken, Task> method, TimeSpan timeout,
            TimeSpan timeToWait, CancellationToken cancellationToken)
        {
            // The timer starts here, so time spent inside attempts counts against the timeout as
            // well as the pauses.
            using var timeoutToken = new CancellationTokenSource(timeout);

            // Caller cancellation is forwarded into the timeout source, so one token covers both
            // the time limit and the caller. Both are released when the polling ends.
            using var callerRegistration = cancellationToken.Register(timeoutToken.Cancel);

            Exception exception = null;

            while (!timeoutToken.Token.IsCancellationRequested)
            {
                exception = null;

                try
                {
                    await method(timeoutToken.Token);
                    // Any attempt that completes without throwing ends polling at once.
                    return;
                }
                catch (Exception e)
                {
                    exception = e;
                }

                try
                {
                    // The pause ends early when the token fires; the cancellation is swallowed so
                    // the loop test sees it and exits.
                    await Task.Delay(timeToWait, timeoutToken.Token);
                }
                catch (TaskCanceledException)
                {
                }
            }

            // Without an exception from the last attempt, running out of time returns normally
            // with no signal.
            if (exception != null)
            {
                throw new Exception("Check inner exception", exception);
            }
        }

        [MethodDebugTime]
        public static async Task<T> Do<T>(
            Func<CancellationToken, Task<DoResult<T>>> method, TimeSpan timeout,
            TimeSpan timeToWait, CancellationToken cancellationToken)
        {
            using var timeoutToken = new CancellationTokenSource(timeout);
            using var callerRegistration = cancellationToken.Register(timeoutToken.Cancel);

            Exception exception = null;

            DoResult<T> result = null;
            while (!timeoutToken.Token.IsCancellationRequested)
            {
                // An unsuccessful result clears an earlier attempt's exception, so the call then
                // returns instead of throwing.
                exception = null;

                try
                {
                    result = await method(timeoutToken.Token);

                    if (result.IsSuccess)
                    {
                        return result.Result;
                    }
                }
                catch (Exception e)
                {
                    exception = e;
                }

                try
                {
                    await Task.Delay(timeToWait, timeoutToken.Token);
                }
                catch (TaskCanceledException)
                {
                }
            }

            if (exception != null)
            {
                throw new Exception("Check inner exception", exception);
            }

            // Time ran out after an unsuccessful result, so that result's value is returned
            // anyway; with no attempt made at all, the default is.
            return result == null ? default(T) : result.Result;
        }
    }

    /// <summary>
    /// IsSuccess decides whether polling stops; Result is returned on success and also when time
    /// runs out after an unsuccessful attempt.
    /// </summary>
    public class DoResult<T>
    {
        public bool IsSuccess { get; set; }

        public T Result { get; set; }
    }
}
