/*
 * Base response whose header is typed by interface; RpcResponse casts it.
 */
namespace Zalritro.Messaging.RPC
{
    public abstract class RpcResponseBase : Interfaces.ITrackable
    {
        public Interfaces.ITrackableHeader Header { get; set; }
    }
}
