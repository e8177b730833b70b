using Zalritro.Messaging.RPC;

namespace Zalritro.RemoteProcess.Messaging
{
    /// <summary>
    /// Derives from the RpcResponse in Zalritro.Messaging.RPC.
    /// </summary>
    public class RpcMessageResponse : RpcResponse
    {
    }
}
