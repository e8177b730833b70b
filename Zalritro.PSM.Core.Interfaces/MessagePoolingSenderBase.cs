/*
 * Sender base that wraps another sender: EndPoint forwards to InnerMessageSender, and both
 * synchronous sends block on the abstract async ones. SendMessageTimeout, Serializer and
 * Interceptor are only stored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zalritro.PSM.Core.Interfaces.Selftests;
using Zalritro.Serialization.Interfaces;

namespace Zalritro.PSM.Core.Interfaces
{
    public abstract class MessagePoolingSenderBase<T> : IMessageSender<T>
    {
        public ChannelEndPoint EndPoint
        {
            // InnerMessageSender must be set first, otherwise reading or writing EndPoint throws
            // NullReferenceException.
            get { return InnerMessageSender.EndPoint; }
            set { InnerMessageSender.EndPoint = value; }
        }

        public ISerializer Serializer { get; set; }


        public IMessageInterceptor<string> Interceptor { get; set; }


        public IMessageSender<T> InnerMessageSender { get; set; }


        public TimeSpan SendMessageTimeout { get; set; }


        public abstract Task<SendMessageResponse> SendMessageAsync(SendMessageRequest<T> message, CancellationToken cancellationToken = default(CancellationToken));


        public abstract Task<SendMessageResponse> SendExceptionAsync(SendExceptionRequest message, CancellationToken cancellationToken = default(CancellationToken));


        public virtual SendMessageResponse SendMessage(SendMessageRequest<T> message)
        {
            // Blocks on the task and passes no cancellation token. Failures come back wrapped in
            // AggregateException.
            return SendMessageAsync(message).Result;
        }


        public virtual SendMessageResponse SendException(SendExceptionRequest message)
        {
            return SendExceptionAsync(message).Result;
        }


        public virtual SelftestResult Selftest()
        {
            // Reports success under the calling method's name.
            return new SelftestResult(String.Empty);
        }
    }
}
