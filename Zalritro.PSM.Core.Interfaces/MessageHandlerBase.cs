/*
 * Base handler in which subclasses write only the async handler. The synchronous form and a
 * passing self-test are provided here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zalritro.PSM.Core.Interfaces.Selftests;

namespace Zalritro.PSM.Core.Interfaces
{
    public abstract class MessageHandlerBase<T, R> : IMessageHandler<T, R>
    {

        public TimeSpan HandleTimeout { get; set; }
        public virtual R HandleMessage(T inputMessage)
        {
            // Blocks until the task ends, passing no cancellation token. Exceptions from the task
            // surface wrapped in AggregateException.
            return HandleMessageAsync(inputMessage).Result;
        }


        public abstract Task<R> HandleMessageAsync(T inputMessage, CancellationToken cancellationToken = default(CancellationToken));


        public virtual SelftestResult Selftest()
        {
            return new SelftestResult(String.Empty);
        }
    }
}
