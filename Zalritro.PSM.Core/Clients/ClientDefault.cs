using Zalritro.PSM.Core.Interfaces;
using Zalritro.Messaging.RPC.Interfaces;
using System;
using Zalritro.PSM.Core.Container;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Obvivan.Logging.Aspects;
using System.Threading;

namespace Zalritro.PSM.Core.Clients
{
    /// <summary>
    /// Default implementation for client
    /// Sends message to service and just waits for result
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    public class ClientDefault<T, R> : MessageHandlerBase<T, R>
    {
        private readonly IMessageSender<T> _sender;
        private readonly IMessageReceiver<R> _receiver;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="sender">T type sender</param>
        /// <param name="receiver">R type receiver</param>
        public ClientDefault(IMessageSender<T> sender, IMessageReceiver<R> receiver)
        {
            _sender = sender;
            _receiver = receiver;

            // Only the sender is required; a null receiver is accepted and makes every call send
            // and then return default(R) without waiting for a reply.
            if (_sender == null)
            {
                throw new ArgumentNullException("Sender can't be null");
            }
        }

        /// <summary>
        /// Handles message async, provides tracking capabilities for T type
        /// ITrackable- all structural chain should already be created. TD->T*->I*->IB*
        /// TrackId must be set, otherwise an exception is thrown
        /// SenderAddress and ReceiverAddress will be set as TrackId string
        /// For other T types SenderAddress is a new guid string and ReceiverAddress is the MessageId
        /// </summary>
        /// <param name="inputMessage">T message</param>
        /// <param name="cancellationToken">Used to cancel async task</param>
        /// <returns>R type</returns>
        public override async Task<R> HandleMessageAsync(T inputMessage, CancellationToken cancellationToken = default(CancellationToken))
        {
            // For ITrackable input both addresses come from the same TrackId, so the reply is
            // looked up at the address the request was sent to.
            string senderAddress = null;
            string receiverAddress = null;

            //in case T is ITrackable - wearing special glasses
            if (inputMessage is ITrackable)
            {
                var trackable = inputMessage as ITrackable;

                //check if there is a header
                if (trackable.Header == null || trackable.Header.TrackId == Guid.Empty)
                {
                    // Thrown before anything is sent, so an untracked message never leaves the
                    // client.
                    throw new Exception("ITrackable T should have valid TrackId, please set TrackId before sending message");
                }

                //set the sender address
                senderAddress = trackable.Header.TrackId.ToString();

                //set the receiver address
                receiverAddress = trackable.Header.TrackId.ToString();

                //set the time stamps
                trackable.Header.Timing.RequestSent = DateTime.UtcNow;
            }
            else
            {
                // A fresh sender address per call; the receiver address stays null so the exec
                // step falls back to the MessageId returned by the send.
                senderAddress = Guid.NewGuid().ToString();
                receiverAddress = null;
            }

            // RequestSent is stamped before this await, so the span up to ResponseRecieved
            // includes sending, waiting and deleting the reply.
            var result = await HandleMessageExec(inputMessage, senderAddress, receiverAddress, cancellationToken);

            //in case R is ITrackable - wearing special glasses
            if(result is ITrackable)
            {
                // Assumes a trackable reply carries a Header with Timing; a null there throws here
                // after the reply was already removed from the queue.
                var trackable = result as ITrackable;

                //set the time stamps
                trackable.Header.Timing.ResponseRecieved = DateTime.UtcNow;
            }

            return result;
        }

        /// <summary>
        /// The method does actual message sending, using cancellationToken to
        /// stop waiting for result
        /// </summary>
        /// <param name="inputMessage"></param>
        /// <param name="senderAddress"></param>
        /// <param name="receiverAddress"></param>
        /// <param name="cancellationToken">Used to break execution</param>
        /// <returns>R type</returns>
        internal virtual async Task<R> HandleMessageExec(T inputMessage, string senderAddress, string receiverAddress, CancellationToken cancellationToken = default(CancellationToken))
        {
            SendMessageResponse sendResponse = null;
            GetMessageResponse<R> getResponse = null;

            sendResponse = await _sender.SendMessageAsync(new SendMessageRequest<T>() { Address = senderAddress, Body = inputMessage }, cancellationToken);

            if (_receiver != null)
            {
                // An explicit receiver address wins; otherwise the reply is expected at the id the
                // sender assigned to this message.
                receiverAddress = receiverAddress == null ? sendResponse.MessageId : receiverAddress;
                getResponse = await _receiver.GetMessageAsync(new GetMessageRequest() { Address = receiverAddress }, cancellationToken);
                if(getResponse != null)
                {
                    // The reply is deleted before its body is returned, so a cancellation here
                    // loses the reply even though it was received.
                    await _receiver.DeleteMessageAsync(new DeleteMessageRequest() { Address = getResponse.MessageHandle}, cancellationToken);
                    return getResponse.Body;
                }

                // A null response from the receiver is treated as no reply and yields default(R),
                // not an error.
                return default(R);
            }

            return default(R);
            
        }
    }
}
