/*
 * Adds to IService a receiver of T, a handler from T to R and a sender of R, so the three types
 * line up.
 */
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Selftests;

namespace Zalritro.PSM.Core.Interfaces
{
    public interface IServiceGeneric<T, R> : IService, ISelftest
    {
        IMessageReceiver<T> InputChannel { get; set; }
        IMessageSender<R> OutputChannel { get; set; }
        IMessageHandler<T, R> MessageHandler { get; set; }
    }
}
