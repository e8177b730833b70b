/*
 * Resolves the ISddClient from the named region's container, or null for unknown regions.
 */
using Unity;
using Zalritro.RemoteProcess.SDD.Interfaces;

namespace Zalritro.RPM.Client.Factory {
	public class SddClientFactory {
		public static ISddClient GetClient(string regionName) {
			return ServiceFactory.Instance.GetInstance<ISddClient>(regionName);
		}
	}
}
