/*
 * Handler contract turning an input T into a result R, either synchronously or asynchronously. It
 * also has a timeout property and a self-test.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zalritro.PSM.Core.Interfaces.Selftests;

namespace Zalritro.PSM.Core.Interfaces
{
    public interface IMessageHandler<T, R> : Zalritro.PSM.Core.Interfaces.Selftests.ISelftest
    {
        TimeSpan HandleTimeout { get; set; }


        R HandleMessage(T inputMessage);


        Task<R> HandleMessageAsync(T inputMessage, CancellationToken cancellationToken = default(CancellationToken));
    }
}
