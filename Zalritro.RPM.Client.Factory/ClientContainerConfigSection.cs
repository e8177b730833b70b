/*
 * Configuration section whose Clients collection lists the per-region client entries that
 * ServiceFactory reads.
 */
using System.Configuration;

namespace Zalritro.RPM.Client.Factory {
	public class ClientContainerConfigSection : ConfigurationSection {
		[ConfigurationProperty("Clients")]
		public ClientsCollection Clients {
			get {
				return (ClientsCollection)this["Clients"];
			}
		}
	}
}
