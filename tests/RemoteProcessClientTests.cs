/*
 * Drives RemoteProcessClient, which passes an RpcMessageRequest to a message handler, reports the
 * round trip to an IClientSense and raises SenseMessageSent with whether that report went out. The
 * first and last tests use handlers built from configuration sections with a server started
 * through Psm, and read reports back by TrackId. The middle tests use a Handler wrapping a lambda
 * and the in-memory SenseLog, so a null reply, an exception, a stray reply or a failing report can
 * be forced. The event is awaited through Psm.Eventually rather than expected when HandleMessage
 * returns.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obvivan.Logging;
using Xunit;
using Zalritro.Messaging.RPC;
using Zalritro.PSM.Bundle.DefaultClient;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.RemoteProcess.Client;
using Zalritro.RemoteProcess.Messaging;
using Zalritro.RemoteProcess.Sense;
using Zalritro.RemoteProcess.Sense.Interfaces;
using Zalritro.RemoteProcess.Sense.Interfaces.Models;
using RpcResponse = Zalritro.RemoteProcess.Messaging.ResponseTypes.RpcResponse;

namespace ReadinessTool.Tests
{
    /// <summary>RemoteProcessClient over the IL client section with a server answering, its error rules, and ClientSense.</summary>
    [Collection("PSM config")]
    public class RemoteProcessClientTests
    {
        static IClientSense ConfiguredSense()
        {
            // A ClientSense whose handler is built from the PSM.Client.Sense configuration
            // section.
            return new ClientSense(new PsmClientFactory<SendRequest, object>("PSM.Client.Sense"), new Log4NetLoggingProvider());
        }

        [Fact]
        public void RequestWithoutHeaderGetsATrackIdAndTheReplyIsReported()
        {
            Psm.EnsureResources();
            var client = new RemoteProcessClient(new PsmClientFactory<RpcMessageRequest, RpcMessageResponse>("PSM.Client.IL"), ConfiguredSense(), new Log4NetLoggingProvider());
            var events = new ConcurrentQueue<bool>();
            client.SenseMessageSent += (s, ok) => events.Enqueue(ok);
            var server = Psm.Server("IL");
            try
            {
                var request = new RpcMessageRequest { Body = "ping" };
                // The request has no Header; HandleMessage gives it one with a fresh TrackId, and
                // the reply carries the same id back.
                var reply = client.HandleMessage(request);

                Assert.NotEqual(Guid.Empty, request.Header.TrackId);
                Assert.Equal(request.Header.TrackId, reply.Header.TrackId);
                Assert.Equal("ping", reply.Body);
                Assert.True(reply.Result.IsSuccessfull);
                // The report is found by that TrackId and records status OK with the same
                // RequestHandled time the reply carries.
                var report = Psm.SenseReport(request.Header.TrackId);
                Assert.Equal("OK", report.RoundTripStatus);
                Assert.Equal(reply.Header.Timing.RequestHandled, report.Timimg.RequestHandled);
                Assert.True(Psm.Eventually(() => events.SequenceEqual(new[] { true })));
            }
            finally
            {
                // Stopped in finally so a failed assertion doesn't leave the server running for
                // later tests.
                server.Stop();
            }
        }

        /// <summary>Records the reports; fails every send while Fail is set.</summary>
        class SenseLog : IClientSense
        {
            /// <summary>
            /// Every request is recorded before Fail is checked, so failed sends are in the log
            /// too.
            /// </summary>
            public readonly ConcurrentQueue<SendRequest> Reports = new ConcurrentQueue<SendRequest>();
            public bool Fail;

            public SendResponse Send(SendRequest request) { return SendAsync(request).Result; }

            public Task<SendResponse> SendAsync(SendRequest request, CancellationToken cancellationToken = default(CancellationToken))
            {
                Reports.Enqueue(request);
                // Throws directly rather than returning a faulted task.
                if (Fail)
                    throw new InvalidOperationException("sense down");
                return Task.FromResult(new SendResponse { IsSuccessful = true });
            }
        }

        static RemoteProcessClient Client(Func<RpcMessageRequest, RpcMessageResponse> answer, SenseLog sense, ConcurrentQueue<bool> events)
        {
            // The cast makes the message-handler overload of the constructor the one chosen.
            var client = new RemoteProcessClient((IMessageHandler<RpcMessageRequest, RpcMessageResponse>)new Handler<RpcMessageRequest, RpcMessageResponse>(answer), sense, new Log4NetLoggingProvider());
            client.SenseMessageSent += (s, ok) => events.Enqueue(ok);
            return client;
        }

        [Fact]
        public async Task NullReplyIsAFailedResultReportedAsNoResult()
        {
            var sense = new SenseLog();
            var events = new ConcurrentQueue<bool>();
            var client = Client(r => null, sense, events);

            // A null reply comes back as a result with IsSuccessfull false rather than as null.
            var result = await client.HandleMessageAsync(new RpcMessageRequest(), CancellationToken.None);
            Assert.False(result.Result.IsSuccessfull);
            Assert.True(Psm.Eventually(() => events.Count == 1));
            // The report's status is NoResult, and the true event means the report itself was
            // sent.
            Assert.Equal("NoResult", sense.Reports.Single().RoundTripStatus);
            Assert.True(events.Single());

            // A report that can't be sent is signalled as false.
            sense.Fail = true;
            await client.HandleMessageAsync(new RpcMessageRequest(), CancellationToken.None);
            Assert.True(Psm.Eventually(() => events.Count == 2));
            Assert.False(events.Last());
        }

        [Fact]
        public async Task ExceptionOrAReplyForAnotherTrackIdBecomesACommunicationError()
        {
            var sense = new SenseLog();
            var events = new ConcurrentQueue<bool>();
            var request = new RpcMessageRequest();
            // The handler's exception is caught and turned into a reply whose Body is a serialized
            // RpcResponse.
            var failed = await Client(r => { throw new TimeoutException("lost"); }, sense, events).HandleMessageAsync(request, CancellationToken.None);

            var body = JsonConvert.DeserializeObject<RpcResponse>(failed.Body);
            // Code 10 with the request's TrackId marks the communication error, and the
            // exception's text goes into the report's RoundTripException.
            Assert.Equal(new object[] { false, 10, request.Header.TrackId }, new object[] { body.IsSuccessful, body.Code, body.TrackId });
            Assert.True(Psm.Eventually(() => events.Count == 1));
            Assert.Equal("Exception", sense.Reports.Single().RoundTripStatus);
            Assert.Contains("lost", sense.Reports.Single().RoundTripException);

            var other = new RpcMessageRequest { Header = new RpcHeader { TrackId = Guid.NewGuid() } };
            // The handler answers with a random TrackId instead of the request's, so the reply is
            // taken as not belonging to it.
            var foreign = await Client(r => new RpcMessageResponse { Header = new RpcHeader { TrackId = Guid.NewGuid() }, Body = "x", Result = new RpcResult() }, sense, events)
                .HandleMessageAsync(other, CancellationToken.None);
            body = JsonConvert.DeserializeObject<RpcResponse>(foreign.Body);
            // Same error body as for the exception, carrying the request's TrackId, not the stray
            // reply's.
            Assert.Equal(new object[] { false, 10, other.Header.TrackId }, new object[] { body.IsSuccessful, body.Code, body.TrackId });
            // No reply came back for the request's TrackId: reported once as NoResult.
            Assert.True(Psm.Eventually(() => events.Count == 2));
            Assert.Equal(2, sense.Reports.Count);
            var report = sense.Reports.Last();
            Assert.Equal(new object[] { "NoResult", other.Header.TrackId, true }, new object[] { report.RoundTripStatus, report.TrackId, events.Last() });
            // ResponseRecieved is still filled in although the reply was rejected.
            Assert.NotEqual(default(DateTime), report.Timimg.ResponseRecieved);
        }

        [Fact]
        public async Task ClientSenseSendsReportsThroughItsHandler()
        {
            Psm.EnsureResources();
            var sense = ConfiguredSense();
            var first = new SendRequest { TrackId = Guid.NewGuid(), RoundTripStatus = "OK", RoundTripTime = 12 };
            var second = new SendRequest { TrackId = Guid.NewGuid(), RoundTripStatus = "NoResult" };

            // Sync and async sends both reach the server, and the reports read back by TrackId
            // keep the fields sent.
            Assert.True(sense.Send(first).IsSuccessful);
            Assert.True((await sense.SendAsync(second)).IsSuccessful);
            Assert.Equal(12, Psm.SenseReport(first.TrackId).RoundTripTime);
            Assert.Equal("NoResult", Psm.SenseReport(second.TrackId).RoundTripStatus);

            // A handler that always throws: SendAsync lets the exception out as it is, while Send
            // wraps it in an AggregateException, as blocking on a faulted task does.
            var failing = new ClientSense((IMessageHandler<SendRequest, object>)new Handler<SendRequest, object>(r => { throw new InvalidOperationException("down"); }), new Log4NetLoggingProvider());
            await Assert.ThrowsAsync<InvalidOperationException>(() => failing.SendAsync(first));
            Assert.IsType<InvalidOperationException>(Assert.Throws<AggregateException>(() => failing.Send(first)).InnerException);
        }
    }
}
