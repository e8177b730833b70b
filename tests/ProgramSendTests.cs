/*
 * Drives the program's send path for one region. Send gets the region's client from
 * MessageHandlerFactory, listens to SenseMessageSent, calls MessageHandling.SendMessageAsync and
 * returns the result together with the events it saw. One test starts a server for IL and expects
 * its reply. The other leaves US unanswered and expects the sent message back carrying an error.
 * Both then read the sense report for the message's track id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using ReadinessTool.Client;
using ReadinessTool.Interface.Messages;
using Xunit;
using Zalritro.Messaging.RPC;
using Zalritro.RemoteProcess.Client;
using Zalritro.RemoteProcess.Messaging;
using Zalritro.RPM.Client.Factory;

namespace ReadinessTool.Tests
{
    /// <summary>
    /// The program's send path: MessageHandling.SendMessageAsync through the region's client from
    /// MessageHandlerFactory, as Program.SendReceive calls it, with the sense report and SenseMessageSent.
    /// </summary>
    [Collection("PSM config")]
    public class ProgramSendTests
    {
        /// <summary>
        /// Each message gets a new TrackId, so its sense report can be found by itself.
        /// </summary>
        static ReadinessMessage NewMessage(string region)
        {
            return new ReadinessMessage
            {
                Header = new RpcHeader { TrackId = Guid.NewGuid() },
                SiteName = "site-1",
                Buffer = "QWERTY",
                LastMessages = new List<ReadinessMessage>(),
                Region = region
            };
        }

        /// <summary>Sends as Program does, with SenseMessageSent subscribed as Main subscribes it; returns the result and the events seen.</summary>
        static async Task<Tuple<ReadinessMessage, ConcurrentQueue<bool>>> Send(ReadinessMessage message)
        {
            Psm.EnsureResources();
            var client = MessageHandlerFactory.GetClient(message.Region);
            var events = new ConcurrentQueue<bool>();
            // The subscription casts the client to RemoteProcessClient, so a factory that returned
            // any other client type would throw InvalidCastException there.
            EventHandler<bool> handler = (s, ok) => events.Enqueue(ok);
            ((RemoteProcessClient)client).SenseMessageSent += handler;
            // The finally block removes the handler, so it does not stay on the client after a
            // failed send.
            try
            {
                var result = await MessageHandling.SendMessageAsync(client, message);
                // The event is waited for with Psm.Eventually rather than checked at once after
                // the send returns.
                Assert.True(Psm.Eventually(() => !events.IsEmpty));
                return Tuple.Create(result, events);
            }
            finally
            {
                ((RemoteProcessClient)client).SenseMessageSent -= handler;
            }
        }

        [Fact]
        public async Task AnsweringRegionGivesTheReplyWithItsTimingsAndReportsOk()
        {
            var server = Psm.Server("IL");
            try
            {
                var message = NewMessage("IL");
                var sent = await Send(message);
                var reply = sent.Item1;

                // The reply is a new object, yet its track id and echoed fields must match the
                // request.
                Assert.NotSame(message, reply);
                Assert.Equal(message.Header.TrackId, reply.Header.TrackId);
                Assert.Equal(new[] { "site-1", "QWERTY", "IL" }, new[] { reply.SiteName, reply.Buffer, reply.Region });
                Assert.Null(reply.MessageException);
                var t = reply.Header.Timing;
                Assert.True(t.RequestSent > DateTime.MinValue && t.RequestSent <= t.RequestHandling && t.RequestHandling <= t.RequestHandled
                    && t.RequestHandled <= t.ResponseRecieved, t.ToString());

                var report = Psm.SenseReport(message.Header.TrackId);
                // An answered round trip is reported as OK, with a true RpcResult and the server's
                // RequestHandling stamp.
                Assert.Equal("OK", report.RoundTripStatus);
                Assert.True(report.RpcResult);
                Assert.Equal(t.RequestHandling, report.Timimg.RequestHandling);
                // Exactly one SenseMessageSent event is seen, raised with true.
                Assert.Equal(new[] { true }, sent.Item2);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task SilentRegionGivesTheSentMessageWithItsErrorAndIsReported()
        {
            var message = NewMessage("US");
            var before = DateTime.UtcNow;
            var sent = await Send(message);

            // With no reply, the very message that was sent comes back with its MessageException
            // set.
            Assert.Same(message, sent.Item1);
            Assert.Contains("The message didn't arrive to the server", message.MessageException);
            // RequestSent is stamped during this send, and ResponseRecieved later, even though no
            // response arrived.
            Assert.True(message.Header.Timing.RequestSent >= before && message.Header.Timing.ResponseRecieved > message.Header.Timing.RequestSent);
            // NoResult; Exception when the poll's timeout cut its last storage read short (Poller wraps that cancellation).
            Assert.Contains(Psm.SenseReport(message.Header.TrackId).RoundTripStatus, new[] { "NoResult", "Exception" });
            // The sense event is still raised with true even though no reply came.
            Assert.Equal(new[] { true }, sent.Item2);
        }
    }
}
