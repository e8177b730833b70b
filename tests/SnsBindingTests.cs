using System.Collections.Generic;
using Xunit;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Interceptors;
using Zalritro.PSM.TransportBindings.SNS;
using Zalritro.PSM.TransportBindings.SQS;
using Zalritro.Serialization.JsonSerialization;

namespace ReadinessTool.Tests
{
    public class SnsBindingTests
    {
        static readonly JsonSerialization Json = new JsonSerialization();

        [Fact]
        public void PublishesThroughTheInterceptorToARawSubscriber()
        {
            var topic = Aws.NewTopic();
            var url = Aws.NewQueue();
            var queueArn = Aws.Sqs().GetQueueAttributes(url, new List<string> { "QueueArn" }).QueueARN;
            var subscription = Aws.Sns().Subscribe(topic, "sqs", queueArn).SubscriptionArn;
            Aws.Sns().SetSubscriptionAttributes(subscription, "RawMessageDelivery", "true");

            new SnsMessageSender<string>(Aws.Sns(), Json, topic, new CompressionInterceptor())
                .SendMessage(new SendMessageRequest<string> { Body = "ready" });

            var published = Aws.Sqs().ReceiveMessage(url).Messages[0].Body;
            Assert.Equal("\"ready\"", published.Decompress());
        }

        [Fact]
        public void SelftestFindsTheTopicOrFails()
        {
            var topic = Aws.NewTopic();
            var missing = topic.Substring(0, topic.LastIndexOf(':') + 1) + Aws.Name("missing");
            Assert.True(new SnsMessageSender<string>(Aws.Sns(), Json, topic).Selftest().Status);
            var failed = new SnsMessageSender<string>(Aws.Sns(), Json, missing).Selftest();
            Assert.False(failed.Status);
        }
    }
}
