/*
 * Tests ClientDefault in two ways. First it is built by PsmClientFactory from a named Unity
 * section and run against a live server. Then it is built by hand over an in-memory sender and
 * receiver, to check where replies are read and which messages are refused. The "PSM config"
 * collection makes xUnit run these tests one after another, together with the other classes in
 * that collection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zalritro.Messaging.RPC;
using Zalritro.PSM.Bundle.DefaultClient;
using Zalritro.PSM.Core.Clients;
using Zalritro.RemoteProcess.Messaging;

namespace ReadinessTool.Tests
{
    /// <summary>ClientDefault as PsmClientFactory builds it from a Unity section, and its addressing rules.</summary>
    [Collection("PSM config")]
    public class ClientDefaultTests
    {
        [Fact]
        public async Task FactoryBuiltClientGetsTheReplyByTrackIdWithTimingsStamped()
        {
            // The client comes from the "PSM.Client.US" section. The US server is then started,
            // and the finally block stops it so it cannot answer later tests.
            var handler = new PsmClientFactory<RpcMessageRequest, RpcMessageResponse>("PSM.Client.US").CreateInstance();
            var server = Psm.Server("US");
            try
            {
                var request = new RpcMessageRequest { Header = new RpcHeader { TrackId = Guid.NewGuid() }, Body = "ping" };
                var reply = await handler.HandleMessageAsync(request);

                Assert.Equal("ping", reply.Body);
                Assert.Equal(request.Header.TrackId, reply.Header.TrackId);
                Assert.True(reply.Result.IsSuccessfull);
                var t = reply.Header.Timing;
                Assert.Equal(request.Header.Timing.RequestSent, t.RequestSent);
                // All four stamps must be set and must fall in the order sent, handling, handled,
                // received; t.ToString() is shown if they do not.
                Assert.True(t.RequestSent > DateTime.MinValue && t.RequestSent <= t.RequestHandling && t.RequestHandling <= t.RequestHandled
                    && t.RequestHandled <= t.ResponseRecieved, t.ToString());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task UntrackedMessageIsAnsweredAtTheSendsMessageId()
        {
            var sender = new MemorySender<string>();
            var receiver = new MemoryReceiver<string>();
            // The reply "pong" waits at address m-1, which is the id the test expects the sender
            // to give the first send.
            receiver.Put("pong", "m-1");
            var client = new ClientDefault<string, string>(sender, receiver);

            Assert.Equal("pong", await client.HandleMessageAsync("ping"));
            var sent = sender.Sent.Single();
            Assert.Equal("ping", sent.Value);
            // The key of the sent message is a GUID, so even an untracked message gets an id of
            // its own.
            Assert.True(Guid.TryParse(sent.Key, out _));
            Assert.Equal(new[] { "m-1" }, receiver.Asked);
            // After the reply is read it is deleted, and the receiver records that deletion as
            // "h-m-1".
            Assert.Equal(new[] { "h-m-1" }, receiver.Deleted);

            // No reply at the address (m-2): default, and nothing deleted.
            Assert.Null(await client.HandleMessageAsync("again"));
            Assert.Equal(new[] { "m-1", "m-2" }, receiver.Asked);
            Assert.Single(receiver.Deleted);

            // No receiver: the message is sent and default comes back.
            var oneWay = new MemorySender<string>();
            // With a null receiver the client only sends, then returns default, which is null for
            // string.
            Assert.Null(await new ClientDefault<string, string>(oneWay, null).HandleMessageAsync("fire"));
            Assert.Equal("fire", oneWay.Sent.Single().Value);
        }

        [Fact]
        public async Task TrackableMessageWithoutTrackIdIsNotSent()
        {
            var sender = new MemorySender<RpcMessageRequest>();
            var client = new ClientDefault<RpcMessageRequest, RpcMessageResponse>(sender, new MemoryReceiver<RpcMessageResponse>());

            // A request with no Header and a request whose Header lacks a TrackId both throw
            // before anything is sent.
            await Assert.ThrowsAsync<Exception>(() => client.HandleMessageAsync(new RpcMessageRequest()));
            await Assert.ThrowsAsync<Exception>(() => client.HandleMessageAsync(new RpcMessageRequest { Header = new RpcHeader() }));
            Assert.Empty(sender.Sent);
        }
    }
}
