/*
 * Receiver base that wraps another receiver: its EndPoint is the inner receiver's, and every
 * synchronous operation blocks on the matching abstract async one. Subclasses supply the four
 * async operations. Serializer, Interceptor and ReceiveMessageTimeout are only stored here.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zalritro.PSM.Core.Interfaces.Selftests;
using Zalritro.Serialization.Interfaces;

namespace Zalritro.PSM.Core.Interfaces
{
    public abstract class MessagePoolingReceiverBase<T> : IMessageReceiver<T>
    {
        /// <summary>
        /// Reads and writes go straight to InnerMessageReceiver, so it must be set before EndPoint
        /// is touched, otherwise a NullReferenceException follows.
        /// </summary>
        public ChannelEndPoint EndPoint
        {
            get { return InnerMessageReceiver.EndPoint; }
            set { InnerMessageReceiver.EndPoint = value; }
        }

        public ISerializer Serializer { get; set; }


        public IMessageInterceptor<string> Interceptor { get; set; }


        public IMessageReceiver<T> InnerMessageReceiver { get; set; }


        public TimeSpan ReceiveMessageTimeout { get; set; }
        public abstract Task<GetMessageResponse<T>> GetMessageAsync(GetMessageRequest request, CancellationToken cancellationToken = default(CancellationToken));


        public abstract Task<List<GetMessageResponse<T>>> GetMessagesAsync(GetMessagesRequest request, CancellationToken cancellationToken = default(CancellationToken));


        public abstract Task DeleteMessageAsync(DeleteMessageRequest request, CancellationToken cancellationToken = default(CancellationToken));


        public abstract Task RestoreMessageAsync(RestoreMessageRequest request, CancellationToken cancellationToken = default(CancellationToken));


        public virtual GetMessageResponse<T> GetMessage(GetMessageRequest request)
        {
            // Result blocks the caller and passes no cancellation token. Exceptions from the task
            // arrive wrapped in AggregateException.
            return GetMessageAsync(request).Result;
        }


        public virtual List<GetMessageResponse<T>> GetMessages(GetMessagesRequest request)
        {
            return GetMessagesAsync(request).Result;
        }


        public virtual void DeleteMessage(DeleteMessageRequest request)
        {
            // Wait rethrows task failures as AggregateException.
            DeleteMessageAsync(request).Wait();
        }


        public virtual void RestoreMessage(RestoreMessageRequest request)
        {
            RestoreMessageAsync(request).Wait();

        }


        public virtual SelftestResult Selftest()
        {
            // Returns a passing result named after the calling Selftest method, with no inner
            // tests.
            return new SelftestResult(String.Empty);
        }
    }
}
