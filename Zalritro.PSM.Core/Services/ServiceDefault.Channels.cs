/*
 * Wires a service to its channels. The constructor stores the input receiver, a handler obtained
 * from the factory through GetHandler, and the output sender. The two HandleResult overloads send
 * either a reply or an exception to the same address on OutputChannel, and each finishes only when
 * its send has completed.
 */
using Zalritro.PSM.Core.Interfaces;
using System;
using System.Threading.Tasks;

namespace Zalritro.PSM.Core.Services
{
    public partial class ServiceDefault<T, R>
    {
        /// <summary>
        /// Reads InputChannel, hands each message to the factory's handler and sends the reply to
        /// OutputChannel.
        /// </summary>
        public ServiceDefault(IMessageReceiver<T> inputChannel, IMessageHandlerFactory<T, R> handlerFactory, IMessageSender<R> outputChannel)
        {
            InputChannel = inputChannel;
            MessageHandler = GetHandler(handlerFactory);
            OutputChannel = outputChannel;
        }

        /// <summary>
        /// Virtual so that a derived service can change how a reply is delivered. The reply travels
        /// in a SendMessageRequest that carries the caller's address.
        /// </summary>
        internal virtual async Task HandleResult(string address, R reply)
        {
            await OutputChannel.SendMessageAsync(new SendMessageRequest<R>() { Address = address, Body = reply });
        }

        internal virtual async Task HandleResult(string address, Exception ex)
        {
            await OutputChannel.SendExceptionAsync(new SendExceptionRequest() { Address = address, Body = ex });
        }
    }
}
