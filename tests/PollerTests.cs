/*
 * Tests Poller.Do, which runs an attempt, pausing between tries, until it succeeds, the timeout
 * passes or the caller cancels. The typed form stops at a DoResult with IsSuccess set and returns
 * its Result. The untyped form stops at the first attempt that does not throw. At the timeout, Do
 * gives back the last result or wraps the last failure.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zalritro.PSM.Core.Utility;

namespace ReadinessTool.Tests
{
    public class PollerTests
    {
        static readonly TimeSpan Pause = TimeSpan.FromMilliseconds(10);

        [Fact]
        public async Task DoReturnsTheFirstSuccessfulResultAfterUnsuccessfulAndFailedTries()
        {
            int calls = 0;
            // Calls 1 and 2 fail and call 3 succeeds, so Do returns 3 after exactly three
            // attempts.
            int result = await Poller.Do(token => Task.FromResult(new DoResult<int> { IsSuccess = ++calls == 3, Result = calls }),
                TimeSpan.FromSeconds(10), Pause, CancellationToken.None);
            Assert.Equal(3, result);
            Assert.Equal(3, calls);

            calls = 0;
            // The first two calls throw and the third completes, which counts as success for the
            // untyped form.
            await Poller.Do(token => ++calls < 3 ? throw new InvalidOperationException() : Task.CompletedTask,
                TimeSpan.FromSeconds(10), Pause, CancellationToken.None);
            Assert.Equal(3, calls);
        }

        [Fact]
        public async Task AtTheTimeoutDoReturnsTheLastResultOrWrapsTheLastFailure()
        {
            var timeout = TimeSpan.FromMilliseconds(150);
            int calls = 0;
            var watch = Stopwatch.StartNew();
            // No attempt ever succeeds, so Do keeps trying for the full 150 ms and then returns
            // the last Result, which equals the call count.
            int last = await Poller.Do(token => Task.FromResult(new DoResult<int> { Result = ++calls }), timeout, Pause, CancellationToken.None);
            // Using 140 rather than 150 leaves slack for timer resolution.
            Assert.True(watch.Elapsed >= TimeSpan.FromMilliseconds(140), watch.Elapsed.ToString());
            Assert.True(calls > 1);
            Assert.Equal(calls, last);

            calls = 0;
            // Each throw carries its own call number, so the inner exception must be the one from
            // the last attempt.
            var error = await Assert.ThrowsAsync<Exception>(() => Poller.Do<int>(token => throw new InvalidOperationException((++calls).ToString()), timeout, Pause, CancellationToken.None));
            Assert.Equal("Check inner exception", error.Message);
            Assert.Equal(calls.ToString(), Assert.IsType<InvalidOperationException>(error.InnerException).Message);

            error = await Assert.ThrowsAsync<Exception>(() => Poller.Do(token => throw new TimeoutException(), timeout, Pause, CancellationToken.None));
            Assert.Equal("Check inner exception", error.Message);
            Assert.IsType<TimeoutException>(error.InnerException);
        }

        [Fact]
        public async Task TheCallersCancellationEndsThePolling()
        {
            int calls = 0;
            var watch = Stopwatch.StartNew();
            using (var caller = new CancellationTokenSource(TimeSpan.FromMilliseconds(100)))
            {
                // The caller's token ends the polling after about 100 ms, well before the
                // one-minute timeout. Do then returns the last result instead of throwing.
                int last = await Poller.Do(token => Task.FromResult(new DoResult<int> { Result = ++calls }), TimeSpan.FromMinutes(1), Pause, caller.Token);
                Assert.Equal(calls, last);
            }
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());

            // Cancelled before the start: no attempt runs and the typed Do gives the default.
            Assert.Equal(0, await Poller.Do(token => Task.FromResult(new DoResult<int> { IsSuccess = true, Result = 1 }), TimeSpan.FromMinutes(1), Pause, new CancellationToken(true)));

            // Once Do has returned, neither its timer nor the caller's token reaches the token it handed out.
            var handed = new System.Collections.Generic.List<CancellationToken>();
            using (var caller = new CancellationTokenSource())
            {
                await Poller.Do(token => { handed.Add(token); return Task.CompletedTask; }, TimeSpan.FromMilliseconds(50), Pause, caller.Token);
                await Poller.Do(token => { handed.Add(token); return Task.FromResult(new DoResult<int> { IsSuccess = true }); }, TimeSpan.FromMilliseconds(50), Pause, caller.Token);
                // Waits well past the 50 ms timeout, then cancels the caller's source.
                await Task.Delay(200);
                caller.Cancel();
            }
            Assert.All(handed, token => Assert.False(token.IsCancellationRequested));
        }
    }
}
