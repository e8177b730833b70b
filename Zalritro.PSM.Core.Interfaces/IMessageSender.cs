/*
 * Sender contract for messages of type T and for exceptions, each with a synchronous and a
 * cancellable asynchronous form. It also holds a serializer, a string interceptor and an inner
 * sender. The file also declares a factory that creates message handlers.
 */
using System.Threading;
using System.Threading.Tasks;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Selftests;
using Zalritro.Serialization.Interfaces;

namespace Zalritro.PSM.Core.Interfaces
{
    public interface IMessageSender<T> : IChannelEndPoint, Zalritro.PSM.Core.Interfaces.Selftests.ISelftest
    {
        ISerializer Serializer { get; set; }
        IMessageInterceptor<string> Interceptor { get; set; }
        IMessageSender<T> InnerMessageSender { get; set; }


        SendMessageResponse SendMessage(SendMessageRequest<T> message);
        Task<SendMessageResponse> SendMessageAsync(SendMessageRequest<T> message, CancellationToken cancellationToken = default(CancellationToken));


        SendMessageResponse SendException(SendExceptionRequest message);
        Task<SendMessageResponse> SendExceptionAsync(SendExceptionRequest message, CancellationToken cancellationToken = default(CancellationToken));
    }

    public interface IMessageHandlerFactory<T, R>
    {
        IMessageHandler<T, R> CreateInstance();
    }
}
