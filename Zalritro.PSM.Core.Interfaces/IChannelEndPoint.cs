/*
 * Exposes a settable ChannelEndPoint on senders and receivers.
 */
namespace Zalritro.PSM.Core.Interfaces
{
    public interface IChannelEndPoint
    {
        ChannelEndPoint EndPoint { get; set; }
    }
}
