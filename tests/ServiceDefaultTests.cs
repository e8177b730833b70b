/*
 * Checks ServiceDefault end to end over SQS in and S3 storage out, then its rules over the
 * in-memory MemoryReceiver and MemorySender, and finally ServiceContainer. The in-memory tests put
 * messages with fixed ids, start the service, wait with Psm.Eventually until deletes and restores
 * settle, stop it, then compare what the channels recorded. Start must come before the waiting,
 * and Stop comes after it so the service's reading loop does not outlive the test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zalritro.Messaging.RPC;
using Zalritro.Messaging.RPC.Interfaces;
using Zalritro.PSM.Core.Container;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Selftests;
using Zalritro.PSM.Core.Receivers;
using Zalritro.PSM.Core.Services;
using Zalritro.PSM.TransportBindings.SQS;
using Zalritro.PSM.TransportBindings.Storage;
using Zalritro.RemoteProcess.Messaging;
using Zalritro.Serialization.JsonSerialization;
using Obvivan.DocStorage.S3;

namespace ReadinessTool.Tests
{
    /// <summary>ServiceDefault over SQS in and storage out, its rules over in-memory channels, and ServiceContainer.</summary>
    public class ServiceDefaultTests
    {
        [Fact]
        public async Task ServiceAnswersAQueuedRequestInStorageAndDeletesIt()
        {
            var queue = Aws.NewQueue();
            var bucket = Aws.NewBucket();
            var json = new JsonSerialization();
            // No interceptor is passed, so the request travels as plain JSON.
            var service = Psm.Server(queue, bucket, null);
            try
            {
                var request = new RpcMessageRequest { Header = new RpcHeader { TrackId = Guid.NewGuid() }, Body = "ping" };
                await new SqsMessageSender<RpcMessageRequest>(Aws.Sqs(), json, queue).SendMessageAsync(new SendMessageRequest<RpcMessageRequest> { Body = request });

                // Reads replies from the same bucket and "replies/" prefix the server writes to,
                // polling with the two TimeSpans given.
                var replies = new PollingMessageReceiver<RpcMessageResponse>(
                    new DocStorageMessageReceiver<RpcMessageResponse>(new S3DocStorageClient(Aws.S3(), bucket), json, "replies/"), TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(100));
                // The reply is looked up by the request's TrackId, so the server must carry the
                // TrackId over into the reply header.
                var reply = (await replies.GetMessageAsync(new GetMessageRequest { Address = request.Header.TrackId.ToString() })).Body;

                Assert.Equal("ping", reply.Body);
                Assert.Equal(request.Header.TrackId, reply.Header.TrackId);
                // The service stamps the timings while handling: RequestHandling must be set and
                // RequestHandled must not come before it.
                Assert.True(reply.Header.Timing.RequestHandling > DateTime.MinValue && reply.Header.Timing.RequestHandled >= reply.Header.Timing.RequestHandling);
                // Visible plus in-flight counts reaching zero shows the request was deleted, not
                // just hidden; Eventually is used because the delete can land after the reply.
                Assert.True(Psm.Eventually(() =>
                {
                    var a = Aws.Sqs().GetQueueAttributes(queue, new List<string> { "All" });
                    return a.ApproximateNumberOfMessages + a.ApproximateNumberOfMessagesNotVisible == 0;
                }));
            }
            finally
            {
                // Stop sits in finally so the polling service is stopped even when an assertion
                // fails.
                Assert.True(service.Stop());
            }
            Assert.Equal(ServiceStatesEnum.Stopped, service.State);
        }

        static ServiceDefault<string, object> Service(MemoryReceiver<string> input, MemorySender<object> output, Func<string, object> answer)
        {
            // Two concurrent handlers and up to ten messages per read, so five queued messages are
            // enough to test the thread limit.
            return new ServiceDefault<string, object>(input, new Handler<string, object>(answer), output) { MaxConcurrentThreads = 2, MaxReadMessageCount = 10 };
        }

        [Fact]
        public void HandlersRunAtMostMaxConcurrentThreadsAtOnceAndEachReplyGoesToItsMessageId()
        {
            var input = new MemoryReceiver<string>();
            var output = new MemorySender<object>();
            var gate = new ManualResetEventSlim();
            // running counts handlers currently inside the answer, most is the highest value
            // running reached, and received sums CountReceivedMessages over all reads.
            int running = 0, most = 0, received = 0;
            var service = Service(input, output, body =>
            {
                var now = Interlocked.Increment(ref running);
                lock (gate) most = Math.Max(most, now);
                // The gate holds every handler until Set, so in-progress work piles up to the
                // limit.
                gate.Wait();
                Interlocked.Decrement(ref running);
                return body.ToUpper();
            });
            service.OnMessageReceived += (s, e) => Interlocked.Add(ref received, e.CountReceivedMessages);
            for (var i = 0; i < 5; i++)
                input.Put("m" + i, "id" + i);

            Assert.True(service.Start());
            try
            {
                Assert.True(Psm.Eventually(() => running == 2));
                // The pause gives a third handler time to start if the limit were not kept.
                Thread.Sleep(300);
                Assert.Equal(new[] { 2, 2 }, new[] { running, service.MessagesInProgressCount });
                gate.Set();
                // Once the gate opens, all five messages must be deleted and none left in
                // progress.
                Assert.True(Psm.Eventually(() => input.Deleted.Count == 5 && service.MessagesInProgressCount == 0));
            }
            finally
            {
                service.Stop();
            }
            Assert.Equal(2, most);
            Assert.Equal(5, received);
            // Each reply goes to its message's MessageId with the upper-cased body, e.g. "id3=M3";
            // sorting is needed because handlers finish in any order.
            Assert.Equal(Enumerable.Range(0, 5).Select(i => "id" + i + "=M" + i), output.Sent.Select(p => p.Key + "=" + p.Value).OrderBy(x => x));
            // Deletes use the MessageHandle, which Put builds as "h-" plus the id.
            Assert.Equal(Enumerable.Range(0, 5).Select(i => "h-id" + i), input.Deleted.OrderBy(x => x));
        }

        [Fact]
        public void HandlerExceptionIsSentToTheAddressOrWithDlqTheMessageIsRestored()
        {
            // Runs once without and once with DLQEnabled, each on fresh channels and a fresh
            // service.
            foreach (var dlq in new[] { false, true })
            {
                var input = new MemoryReceiver<string>();
                var output = new MemorySender<object>();
                var failures = new ConcurrentQueue<Exception>();
                var service = Service(input, output, body => { throw new InvalidOperationException(body); });
                service.DLQEnabled = dlq;
                service.MessageHandlingFailed += (s, e) => failures.Enqueue(e);
                input.Put("bad", "id1");

                Assert.True(service.Start());
                Assert.True(Psm.Eventually(() => input.Deleted.Count + input.Restored.Count == 1 && service.MessagesInProgressCount == 0));
                service.Stop();

                // MessageHandlingFailed is raised in both modes with the handler's own exception.
                Assert.Equal("bad", failures.Single().Message);
                if (dlq)
                {
                    // With DLQ the message is restored by its handle and nothing is sent.
                    Assert.Equal(new[] { "h-id1" }, input.Restored);
                    Assert.Empty(output.Sent);
                }
                else
                {
                    Assert.Equal("id1", output.Sent.Single().Key);
                    // Without DLQ the exception object itself is sent to the message's MessageId,
                    // and the message is deleted.
                    Assert.Same(failures.Single(), output.Sent.Single().Value);
                    Assert.Equal(new[] { "h-id1" }, input.Deleted);
                }
            }
        }

        class Job : ICompletable
        {
            public bool Completed { get; set; }
        }

        [Fact]
        public void UncompletedReplyRestoresTheMessageAndACompletedOneIsSent()
        {
            var input = new MemoryReceiver<string>();
            var output = new MemorySender<object>();
            // Only the body "done" yields a Completed reply.
            var service = Service(input, output, body => new Job { Completed = body == "done" });
            input.Put("done", "id1");
            input.Put("later", "id2");

            Assert.True(service.Start());
            Assert.True(Psm.Eventually(() => input.Deleted.Count + input.Restored.Count == 2 && service.MessagesInProgressCount == 0));
            service.Stop();

            // Only the completed reply is sent; the uncompleted one's message is restored instead
            // of deleted.
            Assert.Equal("id1", output.Sent.Single().Key);
            Assert.Equal(new[] { "h-id1" }, input.Deleted);
            Assert.Equal(new[] { "h-id2" }, input.Restored);
        }

        [Fact]
        public void StartAndStopFollowTheStatesAndBadLimitsFaultTheStart()
        {
            var service = Service(new MemoryReceiver<string>(), new MemorySender<object>(), body => body);
            var events = new List<string>();
            service.Started += (s, e) => events.Add("Started");
            service.Stopped += (s, e) => events.Add("Stopped");
            service.Faulted += (s, e) => events.Add("Faulted:" + ((ArgumentOutOfRangeException)e).ParamName);

            // A zero limit makes Start return false and fault the service; the Faulted event's
            // ArgumentOutOfRangeException names the bad property.
            service.MaxReadMessageCount = 0;
            Assert.False(service.Start());
            Assert.Equal(ServiceStatesEnum.Faulted, service.State);
            service.MaxReadMessageCount = 1;
            service.MaxConcurrentThreads = 0;
            Assert.False(service.Start());
            // Stop returns false when the service never started.
            Assert.False(service.Stop());

            service.MaxConcurrentThreads = 1;
            Assert.True(service.Start());
            Assert.Equal(ServiceStatesEnum.Started, service.State);
            // A second Start while Started returns false, and a second Stop returns false too, so
            // Started and Stopped are each raised once.
            Assert.False(service.Start());
            Assert.True(service.Stop());
            Assert.Equal(ServiceStatesEnum.Stopped, service.State);
            Assert.False(service.Stop());
            Assert.Equal(new[] { "Faulted:MaxReadMessageCount", "Faulted:MaxConcurrentThreads", "Started", "Stopped" }, events);
        }

        class FailingSelftest : ServiceDefault<string, object>
        {
            public FailingSelftest() : base(new MemoryReceiver<string>(), new Handler<string, object>(b => b), new MemorySender<object>()) { }

            /// <summary>
            /// Throws from Selftest so the container's handling of a failing service can be
            /// checked.
            /// </summary>
            public override SelftestResult Selftest() { throw new InvalidOperationException("not ready"); }
        }

        [Fact]
        public void ContainerStartsStopsAndSelftestsItsServicesAsOne()
        {
            var input = new MemoryReceiver<string>();
            var output = new MemorySender<object>();
            // Both services share one input and output, so the single message "a" yields exactly
            // one send, whichever service reads it.
            var services = new List<IService> { Service(input, output, b => b), Service(input, output, b => b) };
            var container = new ServiceContainer(null, services);

            container.Start();
            Assert.All(services, s => Assert.Equal(ServiceStatesEnum.Started, s.State));
            input.Put("a");
            Assert.True(Psm.Eventually(() => output.Sent.Count == 1));
            var selftest = container.Selftest();
            Assert.True(selftest.Status);
            // The container's selftest holds one inner result per service.
            Assert.Equal(2, selftest.InnerResults.Count);
            container.Stop();
            Assert.All(services, s => Assert.Equal(ServiceStatesEnum.Stopped, s.State));

            // A throwing selftest turns into a failed inner result carrying the exception, and
            // makes the container's status false, instead of the exception escaping Selftest.
            var failing = new ServiceContainer(null, new List<IService> { services[0], new FailingSelftest() }).Selftest();
            Assert.False(failing.Status);
            Assert.Equal("not ready", failing.InnerResults.Single(r => !r.Status).Exception.Message);
        }
    }
}
