/*
 * Standalone sender base that creates its own ChannelEndPoint and leaves both async sends
 * abstract. The synchronous sends block on them without a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zalritro.PSM.Core.Interfaces.Selftests;
using Zalritro.Serialization.Interfaces;

namespace Zalritro.PSM.Core.Interfaces
{
    public abstract class MessageSenderBase<T> : IMessageSender<T>
    {
        public MessageSenderBase()
        {
            // EndPoint starts non-null, so its base address can be set right away.
            EndPoint = new ChannelEndPoint();
        }
        public ChannelEndPoint EndPoint { get; set; }
        public ISerializer Serializer { get; set; }


        public IMessageInterceptor<string> Interceptor { get; set; }


        /// <summary>
        /// Only stored; no member of this class reads it.
        /// </summary>
        public IMessageSender<T> InnerMessageSender { get; set; }


        public abstract Task<SendMessageResponse> SendMessageAsync(SendMessageRequest<T> message, CancellationToken cancellationToken = default(CancellationToken));


        public abstract Task<SendMessageResponse> SendExceptionAsync(SendExceptionRequest message, CancellationToken cancellationToken = default(CancellationToken));


        public virtual SendMessageResponse SendMessage(SendMessageRequest<T> message)
        {
            return SendMessageAsync(message).Result;
        }


        public virtual SendMessageResponse SendException(SendExceptionRequest message)
        {
            // Failures of the async send surface as AggregateException through Result.
            return SendExceptionAsync(message).Result;
        }

        public virtual SelftestResult Selftest()
        {
            // Returns a passing result named after this calling method.
            return new SelftestResult(String.Empty);
        }
    }
}
