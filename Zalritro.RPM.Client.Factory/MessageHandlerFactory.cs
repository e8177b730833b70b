/*
 * Returns the RPC message handler registered in the named region's Unity container, or null when
 * ServiceFactory has no container for that region.
 */
using Unity;
using Zalritro.RemoteProcess.SDD.Interfaces;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.RemoteProcess.Messaging;

namespace Zalritro.RPM.Client.Factory {
	public class MessageHandlerFactory {
        static public IMessageHandler<RpcMessageRequest, RpcMessageResponse> GetClient(string regionName)
        {
		    return ServiceFactory.Instance.GetInstance<IMessageHandler<RpcMessageRequest, RpcMessageResponse>>(regionName);
		}
	}
}
