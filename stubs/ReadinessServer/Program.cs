// Stand-in for the regional readiness servers (IL, US) that ReadinessTool.Client talks to; the real ones
// can't be had. Built on the project's own service side: per region named on the command line, a
// ServiceDefault reads the region's request queue and stores each reply where the client's receiver
// polls for it (replies/<TrackId>: IL in the S3 bucket il-replies, US in the DynamoDB table us-replies).
// The AWS clients reach moto through AWS_ENDPOINT_URL (signing as eu-west-1, where run.sh makes them).
// Stopping it is how a region goes silent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.S3;
using Amazon.SQS;
using Newtonsoft.Json;
using Obvivan.DocStorage.Client;
using Obvivan.DocStorage.DynamoDB;
using Obvivan.DocStorage.S3;
using ReadinessTool.Interface.Messages;
using Zalritro.Messaging.RPC;
using Zalritro.PSM.Core.Container;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Services;
using Zalritro.PSM.Interceptors;
using Zalritro.PSM.TransportBindings.SQS;
using Zalritro.PSM.TransportBindings.Storage;
using Zalritro.RemoteProcess.Messaging;
using Zalritro.Serialization.JsonSerialization;

namespace ReadinessServer
{
    static class Program
    {
        const string QueueUrl = "https://sqs.eu-west-1.amazonaws.com/123456789012/";

        /// <summary>args: regions to serve, e.g. IL US</summary>
        static void Main(string[] args)
        {
            var container = new ServiceContainer(null, args.Select(Service).ToList());
            container.Start();
            Thread.Sleep(Timeout.Infinite);
        }

        static IService Service(string region)
        {
            var json = new JsonSerialization();
            var sqs = new AmazonSQSClient(new AmazonSQSConfig { RegionEndpoint = RegionEndpoint.EUWest1, AuthenticationRegion = "eu-west-1" });
            IMessageReceiver<RpcMessageRequest> input;
            IDocStorageClient storage;
            if (region == "IL")
            {
                // The client compresses IL requests; the interceptor undoes it.
                input = new SqsMessageReceiver<RpcMessageRequest>(sqs, json, QueueUrl + "il-requests", 1, new CompressionInterceptor());
                storage = new S3DocStorageClient(new AmazonS3Client(RegionEndpoint.EUWest1), "il-replies");
            }
            else
            {
                input = new SqsMessageReceiver<RpcMessageRequest>(sqs, json, QueueUrl + "us-requests", 1);
                storage = new DynamoDBDocStorageClient(new AmazonDynamoDBClient(new AmazonDynamoDBConfig { ServiceURL = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL"), AuthenticationRegion = "eu-west-1" }), "us-replies");
            }
            var output = new DocStorageMessageSender<RpcMessageResponse>(storage, json, "replies/");
            return new ServiceDefault<RpcMessageRequest, RpcMessageResponse>(input, new EchoHandlerFactory(region), output)
            {
                Name = region,
                MaxReadMessageCount = 10,
                MaxConcurrentThreads = 4,
                IdleMillisecondsDelay = 500
            };
        }
    }

    class EchoHandlerFactory : IMessageHandlerFactory<RpcMessageRequest, RpcMessageResponse>
    {
        readonly string _region;

        public EchoHandlerFactory(string region) { _region = region; }

        public IMessageHandler<RpcMessageRequest, RpcMessageResponse> CreateInstance() { return new EchoHandler(_region); }
    }

    /// <summary>
    /// Prints the ReadinessMessage it got and its LastMessages, and answers with the request's own body.
    /// </summary>
    class EchoHandler : MessageHandlerBase<RpcMessageRequest, RpcMessageResponse>
    {
        readonly string _region;

        public EchoHandler(string region) { _region = region; }

        public override Task<RpcMessageResponse> HandleMessageAsync(RpcMessageRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            var message = JsonConvert.DeserializeObject<ReadinessMessage>(request.Body);
            Console.WriteLine("{0:HH:mm:ss} [{1} server] Region={2}, SiteName={3}, Exception={4}, LastMessages={5}",
                DateTime.Now, _region, message.Region, message.SiteName, message.MessageException ?? "none", message.LastMessages?.Count ?? 0);
            foreach (var last in message.LastMessages ?? new List<ReadinessMessage>())
                Console.WriteLine("    " + last);
            return Task.FromResult(new RpcMessageResponse { Body = request.Body, Header = new RpcHeader(), Result = new RpcResult() });
        }
    }
}
