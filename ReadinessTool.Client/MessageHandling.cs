/*
 * Serializes a ReadinessMessage to JSON inside an RPC request, sends it through a message handler
 * and rebuilds the reply as a ReadinessMessage, folding any failure into its MessageException.
 * Also polls a URL with retries until it returns a success status, and logs through log4net.
 */
using System;
using System.Net.Http;
using Zalritro.RemoteProcess.Messaging;
using Newtonsoft.Json;
using ReadinessTool.Interface;
using ReadinessTool.Interface.Messages;
using log4net;
using System.Threading.Tasks;
using Zalritro.PSM.Core.Interfaces;

namespace ReadinessTool.Client {
    public static class MessageHandling {

        /// <summary>
        /// Returns null when the handler throws or returns nothing. When the reply is unsuccessful
        /// or cannot be read, it returns the original message instead, with locally measured
        /// timing.
        /// </summary>
        public static async Task<ReadinessMessage> SendMessageAsync(IMessageHandler<RpcMessageRequest, RpcMessageResponse> client, ReadinessMessage message) {
            // Captured before sending so the fallback timing covers the whole round trip.
            var sendTime = DateTime.UtcNow;
            RpcMessageResponse rpcResult = null;
            RpcMessageRequest rpcMessageRequest = new RpcMessageRequest {
                Header = new Zalritro.Messaging.RPC.RpcHeader {
                    TrackId = message.Header.TrackId
                },
                Body = JsonConvert.SerializeObject(message)
            };
            ReadinessMessage result;
            try {
                rpcResult = await client.HandleMessageAsync(rpcMessageRequest);
                if (rpcResult == null || rpcResult.Result == null || !rpcResult.Result.IsSuccessfull)
                    throw new Exception("The message didn't arrive to the server");
                result = JsonConvert.DeserializeObject<ReadinessMessage>(rpcResult.Body);
                result.Header.Timing = rpcResult.Header.Timing.Clone();
            }
            catch (Exception e) {
                // A null rpcResult means there is no response to attach the error to.
                if (rpcResult == null) {
                    return null;
                }
                rpcResult.Body = message.Body;
                if (rpcResult.Result == null) {
                    rpcResult.Result = new Zalritro.Messaging.RPC.RpcResult();
                }
                // Replaces any reason from the server with the exception text, kept on a single
                // line.
                rpcResult.Result.ErrorReason = e.ToString().Replace(Environment.NewLine, " ");
                result = message;
                result.Header.Timing.RequestSent = sendTime;
                result.Header.Timing.ResponseRecieved = DateTime.UtcNow;
            }
            // Also reached on success, so a successful reply that carries an ErrorReason still
            // sets MessageException.
            if (!String.IsNullOrEmpty(rpcResult.Result.ErrorReason))
                result.MessageException = rpcResult.Result.ErrorReason;
            return result;
        }

        /// <summary>
        /// Makes up to maxRetry+1 GET attempts one second apart and stops at the first success
        /// status, so maxRetry 2 allows three tries. The delay also follows the successful attempt.
        /// Only success and the path are returned, not the body.
        /// </summary>
        public static async Task<GetConfigResult> GetConfig(string path, int maxRetry) {

            var httpClient = new HttpClient();
            bool isSuccess = false;
            int retry = 0;
            while (!isSuccess && retry <= maxRetry) {
                try {
                    using (var response = await httpClient.GetAsync(path))
                    isSuccess = response.IsSuccessStatusCode;
                    retry++;
                } catch (Exception ex) {
                    ForLog(ex);
                    retry++;                    
                }
                await Task.Delay(1000);
            }
            httpClient.Dispose();
            return new GetConfigResult() { IsSuccess = isSuccess, Path = path };
        }

        public static void HandleSenseMessageSentEvent(object sender, bool success, string region) {
            LogManager.GetLogger(typeof(MessageHandling)).InfoFormat("Sense message sent for region {0}: {1}", region, success ? "succeeded" : "failed");
        }

        public static void ForLog(Exception ex) {
            LogManager.GetLogger(typeof(MessageHandling)).Error(ex.Message, ex);
        }
    }

    public static class Extentions {

        /// <summary>
        /// Copies the four timing fields into a new tracker, so the result header does not share
        /// the response's instance.
        /// </summary>
        public static Zalritro.Messaging.RPC.TimeTracker Clone(this Zalritro.Messaging.RPC.TimeTracker source) {
            return new Zalritro.Messaging.RPC.TimeTracker() {
                RequestSent = source.RequestSent,
                ResponseRecieved = source.ResponseRecieved,
                RequestHandled = source.RequestHandled,
                RequestHandling = source.RequestHandling
            };
        }
    }
}
