using System;
using System.Collections.Generic;
using System.Configuration;

namespace Zalritro.RPM.Client.Factory {
	public partial class ClientsCollection : ConfigurationElementCollection, IEnumerable<ClientElement> {

		/// <summary>
		/// Defaults to IL when the attribute is absent.
		/// </summary>
		[ConfigurationProperty("CurrentRegion", DefaultValue = "IL", IsKey = true, IsRequired = true)]
		public string CurrentRegion {
			get {
				return (string)this["CurrentRegion"];
			}
			set {
				this["CurrentRegion"] = value;
			}
		}

		/// <summary>
		/// When overridden in a derived class, creates a new
		/// <see cref="T:System.Configuration.ConfigurationElement"/>.
		/// </summary>
		/// <returns>
		/// A new <see cref="T:System.Configuration.ConfigurationElement"/>.
		/// </returns>
		protected override ConfigurationElement CreateNewElement() {
			// Each child element of the collection becomes a ClientElement.
			return new ClientElement();
		}

		/// <summary>
		/// Gets the element key for a specified configuration element when overridden
		/// in a derived class.
		/// </summary>
		/// <param name="element">
		/// The <see cref="T:System.Configuration.ConfigurationElement"/> to return the key for.
		/// </param>
		/// <returns>
		/// An <see cref="T:System.Object"/> that acts as the key for the specified
		/// <see cref="T:System.Configuration.ConfigurationElement"/>.
		/// </returns>
		protected override object GetElementKey(ConfigurationElement element) {
			// Keys elements by RegionName, which makes region names unique within the collection.
			return ((ClientElement)element).RegionName;
		}

		IEnumerator<ClientElement> IEnumerable<ClientElement>.GetEnumerator() {
			// Enumerates in key order as stored by the base collection, casting each stored
			// element back to ClientElement.
			foreach (var i in BaseGetAllKeys())
				yield return (ClientElement)BaseGet(i);
		}
	}
}
