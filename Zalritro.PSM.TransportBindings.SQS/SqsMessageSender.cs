/*
 * Sends messages and exception reports to one SQS queue, identified by URL, and checks that the
 * queue can be reached. Each send serializes the body to a string and passes it through the
 * optional interceptor when one is set. It then posts the string to the stored queue URL and
 * returns only the SQS message id. The self-test takes the queue name from the URL and asks SQS to
 * resolve it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.SQS;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Selftests;
using Zalritro.Serialization.Interfaces;
using PostSharp.Aspects;

#pragma warning disable 1591

namespace Zalritro.PSM.TransportBindings.SQS
{
    public class SqsMessageSender<T> : MessageSenderBase<T>
    {
        private readonly IAmazonSQS _amazonSqs;

        private readonly string _queueUrl;

        public SqsMessageSender(IAmazonSQS amazonSqs, ISerializer serializer, string queueUrl, IMessageInterceptor<string> interceptor = null)
        {
            if (amazonSqs == null)
                throw new ArgumentNullException("amazonSqs", "value can't be null");

            if (serializer == null)
                throw new ArgumentNullException("serializer", "value can't be null");

            // An empty URL is rejected the same way as a null one, since the send methods and the
            // self-test depend on it.
            if (string.IsNullOrEmpty(queueUrl))
                throw new ArgumentNullException("queueUrl", "value can't be null");

            _amazonSqs = amazonSqs;

            _queueUrl = queueUrl;

            Serializer = serializer;

            Interceptor = interceptor;
        }

        public override async Task<SendMessageResponse> SendMessageAsync(SendMessageRequest<T> message, CancellationToken cancellationToken = new CancellationToken())
        {
            var messageString = "";
            // The serializer writes into the out parameter, so the empty initial value is always
            // overwritten.
            Serializer.Serialize<T>(message.Body, out messageString);

            if (Interceptor != null)
                messageString = await Interceptor.InterceptAsync(messageString, SimpleMessageAction.Send).ConfigureAwait(false);

            var response = await _amazonSqs.SendMessageAsync(new Amazon.SQS.Model.SendMessageRequest
            {
                MessageBody = messageString,

                QueueUrl = _queueUrl
            }, cancellationToken).ConfigureAwait(false);

            // Only the message id is copied from the SQS response.
            return new SendMessageResponse
            {
                MessageId = response.MessageId
            };
        }

        public override async Task<SendMessageResponse> SendExceptionAsync(SendExceptionRequest message, CancellationToken cancellationToken = new CancellationToken())
        {
            var messageString = "";
            // The type argument is inferred from the static type of message.Body rather than given
            // as T.
            Serializer.Serialize(message.Body, out messageString);

            if (Interceptor != null)
                messageString = await Interceptor.InterceptAsync(messageString, SimpleMessageAction.Send).ConfigureAwait(false);

            var response = await _amazonSqs.SendMessageAsync(new Amazon.SQS.Model.SendMessageRequest
            {
                MessageBody = messageString,

                QueueUrl = _queueUrl
            }, cancellationToken).ConfigureAwait(false);

            return new SendMessageResponse
            {
                MessageId = response.MessageId
            };
        }

        public override SelftestResult Selftest()
        {
            return new SelftestResult("").
                AddTest(SqsConnectivityTest);
        }

        internal SelftestResult SqsConnectivityTest()
        {
            var result = new SelftestResult("");

            // For a URL ending in ".../123/orders", the last segment gives the queue name
            // "orders".
            var queueName = _queueUrl.Split('/').Last();

            try
            {
                var response = _amazonSqs.GetQueueUrl(queueName);

                if(response == null)
                    throw new Exception(String.Format("AWS SQS Queue with name:'{0}' not exist", queueName));

                result.Status = true;
            }
            catch (Exception ex)
            {
                // Any failure, including the null-response case above, is recorded in the result
                // instead of being thrown.
                result.Status = false;
                result.Exception = ex;
            }

            return result;
        }
    }
}
