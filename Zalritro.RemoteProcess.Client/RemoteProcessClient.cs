/*
 * Wraps an inner RPC message handler so that each call gets a header with a TrackId, any failure
 * or missing reply is replaced by a failed reply, and a timing report is sent through the sense
 * client. HandleMessageAsync runs the inner handler, picks the reply to return, then starts
 * SendSenseAsync without awaiting it. SendSenseAsync builds an "Exception", "NoResult" or "OK"
 * report and raises SenseMessageSent with the outcome. HandleMessage is a blocking wrapper over
 * the same path.
 */
using Newtonsoft.Json;
using Zalritro.RemoteProcess.Messaging.ResponseTypes;
using Zalritro.RemoteProcess.Sense.Interfaces;
using Zalritro.Messaging.RPC;
using System;
using Obvivan.Logging.Interfaces;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Selftests;
using Zalritro.RemoteProcess.Messaging;
using Zalritro.RemoteProcess.Sense.Interfaces.Models;
using SystemTask = System.Threading.Tasks.Task;
using RpcResponse = Zalritro.RemoteProcess.Messaging.ResponseTypes.RpcResponse;

namespace Zalritro.RemoteProcess.Client
{
    public class RemoteProcessClient :
        IMessageHandler<RpcMessageRequest, RpcMessageResponse>, ISelftest
    {
        /// <summary>
        /// Code written into the JSON body of both substitute replies: the one built after an
        /// exception and the one built after a TrackId mismatch.
        /// </summary>
        const int COMMUNICATION_ERROR = 10; 

        private readonly IMessageHandler<RpcMessageRequest, RpcMessageResponse> _messageHandler;
        /// <summary>
        /// Receives one report per handled message; its result drives SenseMessageSent.
        /// </summary>
        private readonly IClientSense _senseClient;
        private readonly ILogger _logger;

        public TimeSpan HandleTimeout { get; set; }

        /// <summary>
        /// Raised once per report: the sense reply's IsSuccessful, or false if sending threw.
        /// </summary>
        public event EventHandler<bool> SenseMessageSent;

        /// <summary>
        /// Gets the inner handler from the factory, then runs the checks of the other constructor.
        /// </summary>
        public RemoteProcessClient(IMessageHandlerFactory<RpcMessageRequest, RpcMessageResponse> messageHandlerFactory, IClientSense senseClient, ILoggingProvider loggingProvider)
            : this(messageHandlerFactory.CreateInstance(), senseClient, loggingProvider)
        {
        }

        public RemoteProcessClient(IMessageHandler<RpcMessageRequest, RpcMessageResponse> messageHandler, IClientSense senseClient, ILoggingProvider loggingProvider)
        {
            if (messageHandler == null)
                throw new ArgumentNullException("messageHandler", "value can't be null");
            if (loggingProvider == null)
                throw new ArgumentNullException("loggingProvider", "value can't be null");

            // The logger is checked after creation because a provider may return null.
            _logger = loggingProvider.GetLogger(GetType());
           
            if (_logger == null)
                throw new ArgumentNullException("logger", "value can't be null");

            _messageHandler = messageHandler;
            _senseClient = senseClient;
        }

        public SelftestResult Selftest()
        {
            return null;
        }

        public RpcMessageResponse HandleMessage(RpcMessageRequest request)
        {
            // Running on the thread pool means the awaits inside have no caller synchronization
            // context to return to, so blocking on Result here does not wait on the blocked thread
            // itself.
            return SystemTask.Run(async () => await HandleMessageAsync(request, System.Threading.CancellationToken.None)).Result;
        }

        public async System.Threading.Tasks.Task<RpcMessageResponse> HandleMessageAsync(RpcMessageRequest request, System.Threading.CancellationToken cancellationToken)
        {
            // Taken before the header is set up; used as the send time in "Exception" and
            // "NoResult" reports.
            var roundTripStart = DateTime.UtcNow;
            RpcMessageResponse result = null;
            Exception exception = null;
            // Marks a null reply from the handler, or one for another TrackId. The substitute reply
            // is still returned to the caller, but the report goes out as "NoResult" rather than "OK".
            bool mergeReturnedNull = false;
            try
            {
                // These steps change the caller's request object, so the TrackId sent is the one
                // later compared with the reply and reported.
                if (request.Header == null)
                    request.Header = new RpcHeader();

                if (request.Header.TrackId == Guid.Empty)
                    request.Header.TrackId = Guid.NewGuid();

                result = await _messageHandler.HandleMessageAsync(request, cancellationToken);

                if (result == null)
                {
                    _logger.Error("Null response returned");

                    // This substitute has a Result but no Header, so the TrackId check below is
                    // skipped for it.
                    var response = new RpcMessageResponse();
                    response.Result = new RpcResult() { IsSuccessfull = false };
                    result = response;

                    mergeReturnedNull = true;
                }

            }
            catch (Exception ex)
            {
                exception = ex;
                _logger.Error("Remote Procedure Call Error", exception);
            }

            // Taken after the handler returned or threw, so the time spent building substitute
            // replies is not counted.
            var roundTripEnd = DateTime.UtcNow;
            if (exception != null)
            {
                // The returned body is JSON of this object; its Header and Result stay unset.
                var rpcResponse = new RpcResponse()
                {
                    IsSuccessful = false,
                    TrackId = request.Header.TrackId,
                    Code = COMMUNICATION_ERROR
                };
                result = new RpcMessageResponse();
                result.Body = JsonConvert.SerializeObject(rpcResponse);

                _logger.Error("Remote Procedure Call Error", exception);
            }
            else if ((request.Header != null) && (result.Header != null) && request.Header.TrackId != result.Header.TrackId)
            {
                var rpcResponse = new RpcResponse()
                {
                    IsSuccessful = false,
                    TrackId = request.Header.TrackId,
                    Code = COMMUNICATION_ERROR
                };
                result = new RpcMessageResponse();
                result.Body = JsonConvert.SerializeObject(rpcResponse);
                // Reports this case as "NoResult" even though a reply came back.
                mergeReturnedNull = true;

                _logger.Error("RpcHandler received response that contains track id different than the one that was sent. This means there is a mismatch between the sent and received messages.");
            }

			// Don't await, only send sense
            SendSenseAsync(request, mergeReturnedNull ? null : result, exception, roundTripStart, roundTripEnd);

            // The report may still be in flight when the caller gets the result.
            return result;
        }

        /// <summary>
        /// Exception takes priority over a null response, and only the "OK" branch uses the reply's
        /// own Timing values. "Exception" and "NoResult" use the local clock, so a call that starts
        /// and ends 250 ms apart gives RoundTripTime 250; the cast to long drops fractions, so 12.9
        /// ms becomes 12.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SendSenseAsync(RpcMessageRequest request, RpcMessageResponse response, Exception exception, DateTime roundTripStart, DateTime roundTripEnd)
        {
            SendRequest sendRequest;

            if (exception != null)
            {
                sendRequest = new SendRequest
                {
                    RoundTripStatus = "Exception",
                    RoundTripException = exception.ToString(),
                    TrackId = request.Header.TrackId,
                    Action = request.Header.Action,
                    RoundTripTime = (long)(roundTripEnd - roundTripStart).TotalMilliseconds,
                    Timimg = new Timimg
                    {
                        RequestSent = roundTripStart,
                        ResponseRecieved = roundTripEnd
                    }
                };
            }
            else if (response == null)
            {
                sendRequest = new SendRequest
                {
                    RoundTripStatus = "NoResult",
                    TrackId = request.Header.TrackId,
                    Action = request.Header.Action,
                    RoundTripTime = (long)(roundTripEnd - roundTripStart).TotalMilliseconds,
                    Timimg = new Timimg
                    {
                        RequestSent = roundTripStart,
                        ResponseRecieved = roundTripEnd
                    }
                };
            }
            else
            {
                // This branch reads response.Header.Timing and response.Result, so it is reached
                // only with a reply that came back from the handler. The error replies built above
                // have no Header or Result set, and are reported as "Exception" or "NoResult".
                sendRequest = new SendRequest
                {
                    RoundTripStatus = "OK",
                    TrackId = request.Header.TrackId,
                    Action = request.Header.Action,
                    RpcResult = response.Result.IsSuccessfull,
                    RoundTripTime = (long)(response.Header.Timing.ResponseRecieved - response.Header.Timing.RequestSent).TotalMilliseconds,
                    HandlingTime = (long)(response.Header.Timing.RequestHandled - response.Header.Timing.RequestHandling).TotalMilliseconds,
                    Timimg = new Timimg
                    {
                        RequestSent = response.Header.Timing.RequestSent,
                        RequestHandling = response.Header.Timing.RequestHandling,
                        RequestHandled = response.Header.Timing.RequestHandled,
                        ResponseRecieved = response.Header.Timing.ResponseRecieved
                    }
                };
            }

            try
            {
                // Uses a default token, so the caller's cancellation does not stop the report.
                var senseResponse = await this._senseClient.SendAsync(sendRequest, default(System.Threading.CancellationToken));
                RaiseSenseMessageSentEvent(senseResponse.IsSuccessful);
                return senseResponse.IsSuccessful;
            }
            catch (Exception)
            {
                RaiseSenseMessageSentEvent(false);
                return false;
            }
        }

        private void RaiseSenseMessageSentEvent(bool result)
        {
            // Copying the delegate first keeps an unsubscribe between the null check and the call
            // from causing a null call.
            EventHandler<bool> handler = SenseMessageSent;
            if (handler != null)
            {
                handler(this, result);
            }
        }
    }
}
