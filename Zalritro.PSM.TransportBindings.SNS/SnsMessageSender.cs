/*
 * Publishes messages and exceptions to one SNS topic and returns the SNS message id. Each body is
 * serialized, optionally rewritten by an interceptor, then published to the topic ARN fixed at
 * construction. A self-test checks that the topic can be found by the last colon-separated part of
 * that ARN. The client, serializer and topic ARN are required up front; the interceptor may be
 * null and is then skipped.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using Obvivan.Logging;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Selftests;
using Zalritro.Serialization.Interfaces;

namespace Zalritro.PSM.TransportBindings.SNS
{
    public class SnsMessageSender<T> : MessageSenderBase<T>
    {
        private readonly IAmazonSimpleNotificationService _amazonSns;
        private readonly string _topicArn;

        [GeneralLogginigAspect]
        public SnsMessageSender(
            IAmazonSimpleNotificationService amazonSns,
            ISerializer serializer,
            string topicArn,
            IMessageInterceptor<string> interceptor = null)
        {
            if (amazonSns == null) throw new ArgumentNullException(nameof(amazonSns), "value can't be null");
            if (serializer == null) throw new ArgumentNullException(nameof(serializer), "value can't be null");
            // An empty ARN is rejected as well as a null one, and both are reported as
            // ArgumentNullException.
            if (string.IsNullOrEmpty(topicArn)) throw new ArgumentNullException(nameof(topicArn), "value can't be null");

            _amazonSns = amazonSns;
            _topicArn = topicArn;
            Serializer = serializer;
            Interceptor = interceptor;
        }

        [GeneralLogginigAspect]
        public override async Task<SendMessageResponse> SendMessageAsync(SendMessageRequest<T> message, CancellationToken cancellationToken = default(CancellationToken))
        {
            string messageBody;
            Serializer.Serialize(message.Body, out messageBody);

            // The interceptor receives the already-serialized string, and its result replaces the
            // body that gets published.
            if (Interceptor != null)
            {
                messageBody = await Interceptor.InterceptAsync(messageBody, SimpleMessageAction.Send).ConfigureAwait(false);
            }

            var snsMessage = new PublishRequest { Message = messageBody, TopicArn = _topicArn };
            var response = await _amazonSns.PublishAsync(snsMessage, cancellationToken).ConfigureAwait(false);

            // Only the SNS MessageId is carried back; any other fields of the publish response are
            // dropped.
            return new SendMessageResponse { MessageId = response.MessageId };
        }

        [GeneralLogginigAspect]
        public override async Task<SendMessageResponse> SendExceptionAsync(SendExceptionRequest message, CancellationToken cancellationToken = default(CancellationToken))
        {
            string messageBody;
            // This follows the same serialize, intercept and publish path as SendMessageAsync,
            // with the body taken from the exception request.
            Serializer.Serialize(message.Body, out messageBody);

            if (Interceptor != null)
            {
                messageBody = await Interceptor.InterceptAsync(messageBody, SimpleMessageAction.Send).ConfigureAwait(false);
            }

            var snsMessage = new PublishRequest { Message = messageBody, TopicArn = _topicArn };
            var response = await _amazonSns.PublishAsync(snsMessage, cancellationToken).ConfigureAwait(false);

            return new SendMessageResponse { MessageId = response.MessageId };
        }

        [GeneralLogginigAspect]
        public override SelftestResult Selftest()
        {
            // This wraps the single connectivity check into the sender's self-test result.
            return new SelftestResult("").AddTest(SnsConnectivityTest);
        }

        [GeneralLogginigAspect]
        internal SelftestResult SnsConnectivityTest()
        {
            var result = new SelftestResult("");
            // The topic name is the text after the last colon of the ARN, so "a:b:c:orders" gives
            // "orders".
            var topicName = _topicArn.Split(':').Last();

            try
            {
                var topic = _amazonSns.FindTopic(topicName);

                // A missing topic is thrown as an exception so that it lands in the catch below,
                // giving lookup errors and absent topics one failure path.
                if (topic == null)
                {
                    throw new Exception($"AWS Topic with name:'{topicName}' not exist");
                }

                result.Status = true;
            }
            catch (Exception e)
            {
                // Failures are recorded in the result instead of being rethrown, so Selftest still
                // returns normally.
                result.Status = false;
                result.Exception = e;
            }

            return result;
        }
    }
}
