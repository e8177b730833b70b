using Zalritro.Messaging.RPC;

namespace Zalritro.RemoteProcess.Messaging
{
    /// <summary>
    /// Derives from the RpcRequest in Zalritro.Messaging.RPC, not the one in RequestTypes.
    /// </summary>
    public class RpcMessageRequest : RpcRequest
    {
    }
}
