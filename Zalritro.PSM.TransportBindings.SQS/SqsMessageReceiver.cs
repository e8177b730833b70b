/*
 * Receives messages from one SQS queue, turns each body into a T, and can delete a message or make
 * it visible again. The receive methods bound each long-poll call with a linked token that cancels
 * after ForcedTimeout milliseconds. Each received message goes through ProcessReceivedMessage,
 * which runs the optional interceptor on the body string and then deserializes it. A failure at
 * either step removes the message by its receipt handle before throwing. The receipt handle is
 * returned as MessageHandle and is later passed back as Address to delete or restore that message.
 * Selftest checks that the queue named in the URL can be resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.SQS;
using Amazon.SQS.Model;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Selftests;
using Zalritro.Serialization.Interfaces;
using DeleteMessageRequest = Zalritro.PSM.Core.Interfaces.DeleteMessageRequest;

namespace Zalritro.PSM.TransportBindings.SQS
{
    public class SqsMessageReceiver<T> : MessageReceiverBase<T>
    {
        /// <summary>
        /// Milliseconds; the constructor applies it, and a later change to ForcedTimeout is read at
        /// the start of each receive call.
        /// </summary>
        private const int DEFAULT_FORCED_TIMEOUT = 25000;
        private readonly IAmazonSQS _amazonSqs;
        private readonly string _queueUrl;
        /// <summary>
        /// Sent as WaitTimeSeconds on every receive. If this wait is longer than ForcedTimeout, the
        /// timeout token cancels the call first.
        /// </summary>
        private readonly int _waitTimeSeconds;
        private int _forcedTimeout;
        public int ForcedTimeout { get { return _forcedTimeout; } set { _forcedTimeout = value; } }

         public SqsMessageReceiver(IAmazonSQS amazonSqs, ISerializer serializer, string queueUrl, int waitTimeSeconds, IMessageInterceptor<string> interceptor = null)
             : base()
        {
            if (amazonSqs == null) throw new ArgumentNullException("amazonSqs", "value can't be null");
            if (serializer == null) throw new ArgumentNullException("serializer", "value can't be null");
            // An empty URL is rejected here too, not only null.
            if (string.IsNullOrEmpty(queueUrl)) throw new ArgumentNullException("queueUrl", "value can't be null");
            _amazonSqs = amazonSqs;
            _queueUrl = queueUrl;
            _waitTimeSeconds = waitTimeSeconds; Serializer = serializer; Interceptor = interceptor;
            ForcedTimeout = DEFAULT_FORCED_TIMEOUT;
        }

        public override async Task DeleteMessageAsync(DeleteMessageRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The core DeleteMessageRequest name is aliased in the usings, so the SQS model type
            // must be fully qualified here. Address must hold the receipt handle, not the message
            // id.
            await _amazonSqs.DeleteMessageAsync(new Amazon.SQS.Model.DeleteMessageRequest { ReceiptHandle = request.Address, QueueUrl = _queueUrl }, cancellationToken);
        }

        public override async Task<GetMessageResponse<T>> GetMessageAsync(GetMessageRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The using declaration keeps the token source alive until the method returns. This
            // covers the interceptor and deserialization as well as the receive.
            using var timeoutTokenSource = CreateTimeoutToken(cancellationToken, this.ForcedTimeout);
            var linkedCancellationToken = timeoutTokenSource.Token;
            var response = await _amazonSqs.ReceiveMessageAsync(new Amazon.SQS.Model.ReceiveMessageRequest { MaxNumberOfMessages = 1, QueueUrl = _queueUrl, WaitTimeSeconds = _waitTimeSeconds }, linkedCancellationToken).ConfigureAwait(false);
            // Null means no message arrived within the wait time.
            if (response != null && response.Messages.Count > 0)
            {
                return await ProcessReceivedMessage(response.Messages[0], linkedCancellationToken).ConfigureAwait(false);
            }
            else
            {
                return null;
            }
        }

        public override async Task<List<GetMessageResponse<T>>> GetMessagesAsync(GetMessagesRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            using var timeoutTokenSource = CreateTimeoutToken(cancellationToken, this.ForcedTimeout);
            var linkedCancellationToken = timeoutTokenSource.Token;
            var response = await _amazonSqs.ReceiveMessageAsync(new Amazon.SQS.Model.ReceiveMessageRequest
            {
                MaxNumberOfMessages = request.MaxNumberOfMessages,
                QueueUrl = _queueUrl,
                WaitTimeSeconds = _waitTimeSeconds
            }, linkedCancellationToken).ConfigureAwait(false);
            var getMessageResponses = new List<GetMessageResponse<T>>();
            if (response != null)
            {
                // A message whose processing throws is left out of the list.
                // ProcessReceivedMessage has already asked for its deletion, so the list can be
                // shorter than the number received.
                foreach (var message in response.Messages)
                {
                    try
                    {
                        var getMessageResponse = await ProcessReceivedMessage(message, linkedCancellationToken).ConfigureAwait(false);
                        getMessageResponses.Add(getMessageResponse);
                    }
                    catch { }
                }
            }
            return getMessageResponses;
        }

        internal async virtual Task<GetMessageResponse<T>> ProcessReceivedMessage(Message message, CancellationToken cancellationToken = default(CancellationToken))
        {
            string text = message.Body;
            if (Interceptor != null)
            {
                try
                {
                    text = await Interceptor.InterceptAsync(text, SimpleMessageAction.Received).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // Requests deletion of the message so its body, which cannot be processed, is
                    // removed before the error is thrown.
                    DeleteMessage(new DeleteMessageRequest { Address = message.ReceiptHandle, });
                    throw new Exception("Exception on Interceptor. Received message body:" + text, e);
                }
            }
            try
            {
                var body = Serializer.Deserialize<T>(text);
                return new GetMessageResponse<T>
                {
                    Body = body,
                    MessageId = message.MessageId,
                    MessageHandle = message.ReceiptHandle
                };
            }
            catch (Exception e)
            {
                DeleteMessage(new DeleteMessageRequest { Address = message.ReceiptHandle, });
                // The body may hold a serialized Exception sent by the other side. If it reads as
                // one, that exception becomes the inner exception. Otherwise the original
                // deserialization error is wrapped.
                Exception exception = null;
                try { exception = Serializer.Deserialize<Exception>(text); }
                catch { }
                if (exception != null)
                    throw new Exception("Remote processing exception received", exception);
                throw new Exception("Exception on deserialize. Received message body:" + text, e);
            }
        }

        /// <summary>
        /// Each call makes a CancellationTokenSource that cancels after millisecondsDelay, or
        /// sooner when the caller's token fires. The caller disposes it, which also removes its
        /// registration on the caller's token. With the default 25000 ms, a receive is cut off
        /// after 25 seconds even if the caller never cancels.
        /// </summary>
        internal static CancellationTokenSource CreateTimeoutToken(CancellationToken parentToken, int millisecondsDelay)
        {
            var timeoutTokenSource = CancellationTokenSource.CreateLinkedTokenSource(parentToken);
            timeoutTokenSource.CancelAfter(millisecondsDelay);
            return timeoutTokenSource;
        }

        public override async Task RestoreMessageAsync(RestoreMessageRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A visibility timeout of 0 makes the message available again at once to any receiver.
            // The receipt handle in Address must come from an earlier receive.
            await _amazonSqs.ChangeMessageVisibilityAsync(new Amazon.SQS.Model.ChangeMessageVisibilityRequest
            {
                ReceiptHandle = request.Address,
                VisibilityTimeout = 0,
                QueueUrl = _queueUrl
            }, cancellationToken).ConfigureAwait(false);
        }

        public override SelftestResult Selftest()
        {
            return new SelftestResult("").AddTest(SqsConnectivityTest);
        }

        internal SelftestResult SqsConnectivityTest()
        {
            var result = new SelftestResult("");
            // Takes the part after the last slash, so a URL ending in /123/orders gives the name
            // orders.
            var queueName = _queueUrl.Split('/').Last();
            try
            {
                // Any exception, or a null response, sets Status to false. When an exception is
                // thrown, it is recorded in the result rather than passed up.
                var res = _amazonSqs.GetQueueUrl(queueName);
                if (res == null) throw new Exception(string.Format("AWS SQS Queue with name:'{0}' not exist", queueName));
                result.Status = true;
            }
            catch (Exception ex)
            {
                result.Status = false;
                result.Exception = ex;
            }
            return result;
        }
    }
}
