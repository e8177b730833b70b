/*
 * Base request whose header is typed only by interface; RpcRequest casts it.
 */
namespace Zalritro.Messaging.RPC
{
    public abstract class RpcRequestBase : Interfaces.ITrackable
    {
        public Interfaces.ITrackableHeader Header { get; set; }
    }
}
