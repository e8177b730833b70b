using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.SimpleNotificationService;
using ReceiveMessageRequest = Amazon.SQS.Model.ReceiveMessageRequest;
using Newtonsoft.Json;
using Obvivan.DocStorage.S3;
using Xunit;
using Zalritro.Messaging.RPC;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Services;
using Zalritro.PSM.Interceptors;
using Zalritro.PSM.TransportBindings.SNS;
using Zalritro.PSM.TransportBindings.SQS;
using Zalritro.PSM.TransportBindings.Storage;
using Zalritro.RemoteProcess.Messaging;
using Zalritro.RemoteProcess.Sense.Interfaces.Models;
using Zalritro.Serialization.JsonSerialization;

namespace ReadinessTool.Tests
{
    /// <summary>
    /// Tests that use the PSM sections of tests/App.config (fixed queues, topics, bucket) run one at a time, and apart
    /// from all others, since one of them resets the process-wide service locator.
    /// </summary>
    [CollectionDefinition("PSM config", DisableParallelization = true)]
    public class PsmConfigCollection { }

    /// <summary>
    /// The queues, topics and bucket that tests/App.config names, and a regional server as the real one works:
    /// a ServiceDefault reading the region's request queue and writing replies to storage under "replies/".
    /// </summary>
    static class Psm
    {
        public const string Bucket = "psm-replies";

        public static string QueueUrl(string name) { return "https://sqs.eu-west-1.amazonaws.com/123456789012/" + name; }

        /// <summary>
        /// The clients sign for us-east-1 on moto unless told otherwise, so the SNS clients of tests/App.config carry
        /// AuthenticationRegion eu-west-1 to reach the topics under their eu-west-1 ARNs; the topics are made the same way.
        /// </summary>
        static readonly Lazy<bool> Created = new Lazy<bool>(() =>
        {
            var sns = new AmazonSimpleNotificationServiceClient(new SnsAmazonConfig("eu-west-1", 10) { AuthenticationRegion = "eu-west-1" });
            foreach (var name in new[] { "psm-il-requests", "psm-us-requests", "psm-sense" })
            {
                var queueArn = Aws.Sqs().GetQueueAttributes(Aws.NewQueue(name), new List<string> { "QueueArn" }).QueueARN;
                if (name == "psm-il-requests")
                    continue;
                var sub = sns.Subscribe(sns.CreateTopic(name).TopicArn, "sqs", queueArn).SubscriptionArn;
                sns.SetSubscriptionAttributes(sub, "RawMessageDelivery", "true");
            }
            try { Aws.NewBucket(Bucket); } catch (Amazon.S3.AmazonS3Exception e) when (e.ErrorCode == "BucketAlreadyOwnedByYou") { }
            return true;
        });

        public static void EnsureResources() { Assert.True(Created.Value); }

        /// <summary>The server of a configured region: IL reads psm-il-requests through the compression interceptor, US reads psm-us-requests.</summary>
        public static ServiceDefault<RpcMessageRequest, RpcMessageResponse> Server(string region)
        {
            EnsureResources();
            return region == "IL"
                ? Server(QueueUrl("psm-il-requests"), Bucket, new CompressionInterceptor())
                : Server(QueueUrl("psm-us-requests"), Bucket, null);
        }

        /// <summary>
        /// Answers each request with its own body, a new header and a successful result.
        /// It polls without waiting on the queue: a long poll cut short by Stop would still take the next test's request.
        /// </summary>
        public static ServiceDefault<RpcMessageRequest, RpcMessageResponse> Server(string queueUrl, string bucket, IMessageInterceptor<string> interceptor)
        {
            var json = new JsonSerialization();
            var service = new ServiceDefault<RpcMessageRequest, RpcMessageResponse>(
                new SqsMessageReceiver<RpcMessageRequest>(Aws.Sqs(), json, queueUrl, 0, interceptor),
                new Handler<RpcMessageRequest, RpcMessageResponse>(r => new RpcMessageResponse { Header = new RpcHeader(), Body = r.Body, Result = new RpcResult() }),
                new DocStorageMessageSender<RpcMessageResponse>(new S3DocStorageClient(Aws.S3(), bucket), json, "replies/"))
            { MaxConcurrentThreads = 4, MaxReadMessageCount = 10, IdleMillisecondsDelay = 100 };
            Assert.True(service.Start());
            return service;
        }

        static readonly ConcurrentDictionary<Guid, SendRequest> Reports = new ConcurrentDictionary<Guid, SendRequest>();

        /// <summary>The report for trackId from the sense queue (waiting a bounded time); the reports read on the way are kept.</summary>
        public static SendRequest SenseReport(Guid trackId)
        {
            var sqs = Aws.Sqs();
            var url = sqs.GetQueueUrl("psm-sense").QueueUrl;
            for (var i = 0; i < 20 && !Reports.ContainsKey(trackId); i++)
                foreach (var m in sqs.ReceiveMessage(new ReceiveMessageRequest { QueueUrl = url, MaxNumberOfMessages = 10, WaitTimeSeconds = 1 }).Messages)
                {
                    sqs.DeleteMessage(url, m.ReceiptHandle);
                    var report = JsonConvert.DeserializeObject<SendRequest>(m.Body);
                    Reports[report.TrackId] = report;
                }
            SendRequest found;
            Assert.True(Reports.TryGetValue(trackId, out found), "no sense report for " + trackId);
            return found;
        }

        /// <summary>Waits (bounded) until the condition holds.</summary>
        public static bool Eventually(Func<bool> condition, int seconds = 10)
        {
            for (var i = 0; i < seconds * 20 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }
    }

    /// <summary>A message handler, and a factory giving itself, that answers with the given function.</summary>
    class Handler<T, R> : MessageHandlerBase<T, R>, IMessageHandlerFactory<T, R>
    {
        readonly Func<T, R> _answer;

        public Handler(Func<T, R> answer) { _answer = answer; }

        public override async Task<R> HandleMessageAsync(T inputMessage, CancellationToken cancellationToken = default(CancellationToken)) { return _answer(inputMessage); }

        public IMessageHandler<T, R> CreateInstance() { return this; }
    }

    /// <summary>An in-memory channel: messages put in come out of GetMessage(s) (by address for GetMessage); deletes and restores are recorded.</summary>
    class MemoryReceiver<T> : MessageReceiverBase<T>
    {
        public readonly ConcurrentQueue<GetMessageResponse<T>> Queue = new ConcurrentQueue<GetMessageResponse<T>>();
        public readonly ConcurrentQueue<string> Deleted = new ConcurrentQueue<string>(), Restored = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> Asked = new ConcurrentQueue<string>();

        public void Put(T body, string id = null)
        {
            id = id ?? Guid.NewGuid().ToString();
            Queue.Enqueue(new GetMessageResponse<T> { Body = body, MessageId = id, MessageHandle = "h-" + id });
        }

        public override Task<GetMessageResponse<T>> GetMessageAsync(GetMessageRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Asked.Enqueue(request.Address);
            return Task.FromResult(Queue.FirstOrDefault(m => m.MessageId == request.Address));
        }

        public override Task<List<GetMessageResponse<T>>> GetMessagesAsync(GetMessagesRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            var list = new List<GetMessageResponse<T>>();
            GetMessageResponse<T> m;
            while (list.Count < request.MaxNumberOfMessages && Queue.TryDequeue(out m))
                list.Add(m);
            return Task.FromResult(list);
        }

        public override Task DeleteMessageAsync(DeleteMessageRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Deleted.Enqueue(request.Address);
            return Task.FromResult(0);
        }

        public override Task RestoreMessageAsync(RestoreMessageRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Restored.Enqueue(request.Address);
            return Task.FromResult(0);
        }
    }

    /// <summary>An in-memory channel recording what is sent to it (address and body or exception); each send gets MessageId "m-" + count.</summary>
    class MemorySender<T> : MessageSenderBase<T>
    {
        public readonly ConcurrentQueue<KeyValuePair<string, object>> Sent = new ConcurrentQueue<KeyValuePair<string, object>>();

        public override Task<SendMessageResponse> SendMessageAsync(SendMessageRequest<T> message, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Record(message.Address, message.Body);
        }

        public override Task<SendMessageResponse> SendExceptionAsync(SendExceptionRequest message, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Record(message.Address, message.Body);
        }

        Task<SendMessageResponse> Record(string address, object body)
        {
            Sent.Enqueue(new KeyValuePair<string, object>(address, body));
            return Task.FromResult(new SendMessageResponse { MessageId = "m-" + Sent.Count });
        }
    }
}
