/*
 * Receiver contract for messages of type T, with single and batch gets, delete and restore, each
 * in a synchronous and a cancellable asynchronous form. MessageReceiverBase and
 * MessagePoolingReceiverBase implement every synchronous member by blocking on its asynchronous
 * twin, so their subclasses write only the async ones. It also carries a serializer, a string
 * interceptor and an inner receiver.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Selftests;
using Zalritro.Serialization.Interfaces;

namespace Zalritro.PSM.Core.Interfaces
{
    public interface IMessageReceiver<T> : IChannelEndPoint, Zalritro.PSM.Core.Interfaces.Selftests.ISelftest
    {
        ISerializer Serializer { get; set; }
        IMessageInterceptor<string> Interceptor { get; set; }
        IMessageReceiver<T> InnerMessageReceiver { get; set; }


        GetMessageResponse<T> GetMessage(GetMessageRequest request);
        Task<GetMessageResponse<T>> GetMessageAsync(GetMessageRequest request, CancellationToken cancellationToken = default(CancellationToken));


        List<GetMessageResponse<T>> GetMessages(GetMessagesRequest request);
        Task<List<GetMessageResponse<T>>> GetMessagesAsync(GetMessagesRequest request, CancellationToken cancellationToken = default(CancellationToken));


        void DeleteMessage(DeleteMessageRequest request);
        Task DeleteMessageAsync(DeleteMessageRequest request, CancellationToken cancellationToken = default(CancellationToken));

        void RestoreMessage(RestoreMessageRequest request);
        Task RestoreMessageAsync(RestoreMessageRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }
}
