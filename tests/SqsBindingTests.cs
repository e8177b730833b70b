using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.TransportBindings.SQS;
using Zalritro.Serialization.JsonSerialization;

namespace ReadinessTool.Tests
{
    public class SqsBindingTests
    {
        static readonly JsonSerialization Json = new JsonSerialization();

        static SqsMessageReceiver<string> Receiver(string url) { return new SqsMessageReceiver<string>(Aws.Sqs(), Json, url, 0); }

        /// <summary>Messages in the queue, visible or not.</summary>
        internal static int Count(string url)
        {
            var a = Aws.Sqs().GetQueueAttributes(url, new List<string> { "All" });
            return a.ApproximateNumberOfMessages + a.ApproximateNumberOfMessagesNotVisible;
        }

        [Fact]
        public void SendReceiveRestoreDelete()
        {
            var url = Aws.NewQueue();
            var receiver = Receiver(url);
            new SqsMessageSender<string>(Aws.Sqs(), Json, url).SendMessage(new SendMessageRequest<string> { Body = "ready" });
            var got = receiver.GetMessage(new GetMessageRequest());
            Assert.Equal("ready", got.Body);
            Assert.Null(receiver.GetMessage(new GetMessageRequest()));
            receiver.RestoreMessage(new RestoreMessageRequest { Address = got.MessageHandle });
            var again = receiver.GetMessage(new GetMessageRequest());
            Assert.Equal(got.MessageId, again.MessageId);
            receiver.DeleteMessage(new DeleteMessageRequest { Address = again.MessageHandle });
            Assert.Equal(0, Count(url));
        }

        [Fact]
        public void BatchSkipsAndDeletesAnUnreadableBody()
        {
            var url = Aws.NewQueue();
            var sender = new SqsMessageSender<string>(Aws.Sqs(), Json, url);
            foreach (var body in new[] { "a", "b", "c" })
                sender.SendMessage(new SendMessageRequest<string> { Body = body });
            Aws.Sqs().SendMessage(url, "{unreadable");
            var got = Receiver(url).GetMessages(new GetMessagesRequest { MaxNumberOfMessages = 10 });
            Assert.Equal(new[] { "a", "b", "c" }, got.Select(m => m.Body).OrderBy(b => b));
            Assert.Equal(3, Count(url));
        }

        [Fact]
        public async Task UnreadableBodyIsDeletedAndReportedRemoteExceptionComesBack()
        {
            var url = Aws.NewQueue();
            var receiver = Receiver(url);
            Aws.Sqs().SendMessage(url, "{unreadable");
            var e = await Assert.ThrowsAsync<Exception>(() => receiver.GetMessageAsync(new GetMessageRequest()));
            Assert.Equal("Exception on deserialize. Received message body:{unreadable", e.Message);
            Assert.Equal(0, Count(url));

            new SqsMessageSender<string>(Aws.Sqs(), Json, url).SendException(new SendExceptionRequest { Body = new InvalidOperationException("boom") });
            e = await Assert.ThrowsAsync<Exception>(() => receiver.GetMessageAsync(new GetMessageRequest()));
            Assert.Equal("Remote processing exception received", e.Message);
            Assert.Equal("boom", e.InnerException.Message);
            Assert.Equal(0, Count(url));
        }

        [Fact]
        public void SelftestFindsTheQueueByName()
        {
            var url = Aws.NewQueue();
            var missing = url.Substring(0, url.LastIndexOf('/') + 1) + Aws.Name("missing");
            Assert.True(new SqsMessageSender<string>(Aws.Sqs(), Json, url).Selftest().Status);
            Assert.True(Receiver(url).Selftest().Status);
            Assert.False(new SqsMessageSender<string>(Aws.Sqs(), Json, missing).Selftest().Status);
            Assert.False(Receiver(missing).Selftest().Status);
        }
    }
}
