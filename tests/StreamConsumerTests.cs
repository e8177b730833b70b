using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zalritro.PSM.Core.Clients;
using Zalritro.PSM.Core.Container;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.TransportBindings.SQS;
using Zalritro.Serialization.JsonSerialization;

namespace ReadinessTool.Tests
{
    public class StreamConsumerTests
    {
        static readonly JsonSerialization Json = new JsonSerialization();

        class Collector : IBatchListProcessor<string>
        {
            public readonly ConcurrentBag<object> Bodies = new ConcurrentBag<object>();
            public void Process(object body) { Bodies.Add(body); }
        }

        /// <summary>
        /// The listeners ask for sendResponse.MessageId; an SQS reply queue holds the stream, as its
        /// receiver hands out every message in the queue whatever the address.
        /// </summary>
        [Theory, InlineData(false), InlineData(true)]
        public async Task GathersEveryReplyUntilLifeTime(bool withProcessor)
        {
            string requests = Aws.NewQueue(), replies = Aws.NewQueue();
            var processor = withProcessor ? new Collector() : null;
            var client = new ClientStreamConsumerParallel<string, string, string>(
                new SqsMessageSender<string>(Aws.Sqs(), Json, requests),
                new SqsMessageReceiver<string>(Aws.Sqs(), Json, replies, 1), processor,
                new ClientStreamConsumerConfig { ParallelTasks = 2, LifeTime = TimeSpan.FromSeconds(4) });

            // The service side: takes the request and streams three replies back.
            var service = Task.Run(async () =>
            {
                var input = new SqsMessageReceiver<string>(Aws.Sqs(), Json, requests, 1);
                GetMessageResponse<string> request = null;
                for (var i = 0; i < 10 && request == null; i++)
                    request = await input.GetMessageAsync(new GetMessageRequest());
                var output = new SqsMessageSender<string>(Aws.Sqs(), Json, replies);
                for (var n = 1; n <= 3; n++)
                    await output.SendMessageAsync(new SendMessageRequest<string> { Address = request.MessageId, Body = request.Body + n });
            });

            var result = (await client.HandleMessageAsync("r")).ToList();
            await service;
            Assert.Equal(new[] { "r1", "r2", "r3" }, (withProcessor ? processor.Bodies.Cast<string>() : result).OrderBy(b => b));
            if (withProcessor) Assert.Empty(result);
            Assert.Equal(0, SqsBindingTests.Count(replies));
        }
    }
}
