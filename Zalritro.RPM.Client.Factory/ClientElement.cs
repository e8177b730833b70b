/*
 * Configuration element for one region, where RegionName is the collection key and RPMSectionName
 * names the Unity configuration section that ServiceFactory loads into that region's container.
 */
using System.Configuration;

namespace Zalritro.RPM.Client.Factory {
	public class ClientElement : ConfigurationElement {
		[ConfigurationProperty("RegionName", DefaultValue = "", IsKey = true, IsRequired = true)]
		public string RegionName {
			get {
				return (string)this ["RegionName"];
			}
			set {
				this ["RegionName"] = value;
			}
		}

		[ConfigurationProperty("RPMSectionName", DefaultValue = "", IsKey = false, IsRequired = true)]
		public string RPMSectionName {
			get {
				return (string)this ["RPMSectionName"];
			}
			set {
				this ["RPMSectionName"] = value;
			}
		}
	}
}
