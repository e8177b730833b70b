/*
 * Passes send requests to a message handler and reports success once it finishes. Both
 * constructors end in the one that checks arguments and gets a logger. Send blocks on SendAsync,
 * which awaits the handler.
 */
using Obvivan.Logging;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.RemoteProcess.Sense.Interfaces;
using Zalritro.RemoteProcess.Sense.Interfaces.Models;
using Obvivan.Logging.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zalritro.RemoteProcess.Sense
{
    public class ClientSense : IClientSense
    {
        private readonly IMessageHandler<SendRequest, object> _messageHandler;
        private readonly ILogger _logger;

        /// <summary>
        /// Asks the factory for one handler instance, then hands it to the other constructor, so
        /// the same null checks apply to it.
        /// </summary>
        [GeneralLogginigAspect]
        public ClientSense(IMessageHandlerFactory<SendRequest, object> messageHandlerFactory,
                           ILoggingProvider loggingProvider) : this(messageHandlerFactory.CreateInstance(),
                                                                    loggingProvider)
        {            
        }

        [GeneralLogginigAspect]
        public ClientSense(IMessageHandler<SendRequest, object> messageHandler,
                           ILoggingProvider loggingProvider)
        {
            if (messageHandler == null)
                throw new ArgumentNullException("messageHandler", "value can't be null");

            if (loggingProvider == null)
                throw new ArgumentNullException("loggingProvider", "value can't be null");

            // The logger is requested for the runtime type, and a null result is rejected like a
            // null argument.
            _logger = loggingProvider.GetLogger(this.GetType());

            if (_logger == null)
                throw new ArgumentNullException("logger", "value can't be null");

            _messageHandler = messageHandler;
        }

        #region IClientSense Members

        [GeneralLogginigAspect]
        public SendResponse Send(SendRequest request)
        {
            // Runs the async path on a thread-pool task and blocks on Result, so handler
            // exceptions arrive wrapped in an AggregateException.
            return Task.Run(async () =>
            {
                return await SendAsync(request).ConfigureAwait(false);
            }).Result;
        }

        [GeneralLogginigAspect]
        public async Task<SendResponse> SendAsync(SendRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Nothing is read back from the handler: getting past this await means success, and a
            // failure propagates as an exception.
            await _messageHandler.HandleMessageAsync(request, cancellationToken).ConfigureAwait(false);
            var response = new SendResponse();
            response.IsSuccessful = true;
            return response;
        }
        #endregion       
    }
}
