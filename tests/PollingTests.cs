/*
 * Tests the polling wrappers. PollingMessageReceiver retries a document-storage receiver on S3
 * until a reply has been stored, and PollingMessageSender retries an SQS sender until a send
 * succeeds. Both take a timeout and a pause, and both refuse a timeout shorter than the pause.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Obvivan.DocStorage.S3;
using Xunit;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Receivers;
using Zalritro.PSM.Core.Senders;
using Zalritro.PSM.TransportBindings.SQS;
using Zalritro.PSM.TransportBindings.Storage;
using Zalritro.Serialization.JsonSerialization;

namespace ReadinessTool.Tests
{
    public class PollingTests
    {
        static readonly JsonSerialization Json = new JsonSerialization();

        [Fact]
        public async Task ReceiverPollsUntilTheMessageIsStoredOrGivesNullAtTheTimeout()
        {
            var storage = new S3DocStorageClient(Aws.S3(), Aws.NewBucket());
            // The sender and receiver share the "replies/" prefix, so the reply is read from the
            // place it is written.
            var inner = new DocStorageMessageReceiver<string>(storage, Json, "replies/");
            var id = Guid.NewGuid().ToString();
            var pending = new PollingMessageReceiver<string>(inner, TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(100))
                .GetMessageAsync(new GetMessageRequest { Address = id });
            await Task.Delay(500);
            // After 500 ms with nothing stored, the poll is still running.
            Assert.False(pending.IsCompleted);
            await new DocStorageMessageSender<string>(storage, Json, "replies/").SendMessageAsync(new SendMessageRequest<string> { Address = id, Body = "reply" });
            Assert.Equal("reply", (await pending).Body);

            // A timeout equal to the pause is accepted. Since nothing is ever stored at this
            // address, the receiver gives null once the 2 s have passed.
            var quiet = new PollingMessageReceiver<string>(inner, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
            Assert.Null(await quiet.GetMessageAsync(new GetMessageRequest { Address = Guid.NewGuid().ToString() }));
        }

        [Fact]
        public async Task SenderSendsOnceOrFailsAtTheTimeout()
        {
            var url = Aws.NewQueue();
            await new PollingMessageSender<string>(new SqsMessageSender<string>(Aws.Sqs(), Json, url), TimeSpan.FromSeconds(5), TimeSpan.FromMilliseconds(100))
                .SendMessageAsync(new SendMessageRequest<string> { Body = "ready" });
            // Exactly one message reaches the queue, so a successful send is not repeated.
            Assert.Equal(1, SqsBindingTests.Count(url));
            Assert.Equal("ready", new SqsMessageReceiver<string>(Aws.Sqs(), Json, url, 0).GetMessage(new GetMessageRequest()).Body);

            // Keeps the queue URL's base but swaps in a fresh queue name that was never created,
            // so every send fails.
            var missing = url.Substring(0, url.LastIndexOf('/') + 1) + Aws.Name("missing");
            var failing = new PollingMessageSender<string>(new SqsMessageSender<string>(Aws.Sqs(), Json, missing), TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(200));
            // After the 1 s timeout, the last failure comes back wrapped in an Exception with this
            // message.
            var e = await Assert.ThrowsAsync<Exception>(() => failing.SendMessageAsync(new SendMessageRequest<string> { Body = "x" }));
            Assert.Equal("Check inner exception", e.Message);
        }

        [Fact]
        public void TimeoutShorterThanThePauseIsRefused()
        {
            var inner = new SqsMessageSender<string>(Aws.Sqs(), Json, Aws.NewQueue());
            // A one-second timeout with a two-second pause makes the constructor throw
            // ValidationException.
            Assert.Throws<ValidationException>(() => new PollingMessageSender<string>(inner, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2)));
            var receiver = new DocStorageMessageReceiver<string>(new S3DocStorageClient(Aws.S3(), Aws.NewBucket()), Json);
            Assert.Throws<ValidationException>(() => new PollingMessageReceiver<string>(receiver, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2)));
        }
    }
}
