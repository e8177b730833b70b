using System.Configuration;

namespace Zalritro.RPM.Client.Factory
{
    [ConfigurationCollection(typeof(ClientElement), CollectionType = ConfigurationElementCollectionType.BasicMapAlternate)]
    public class ClientsCollection : ConfigurationElementCollection
    {
        private const string ELEMENT_NAME = "Client";

        protected override string ElementName
        {
            get { return ELEMENT_NAME; }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMapAlternate; }
        }

        /// <summary>
        /// With no add tag in a basic map, only children named exactly "Client" are read as
        /// entries.
        /// </summary>
        protected override bool IsElementName(string elementName)
        {
            return elementName == ELEMENT_NAME;
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ClientElement();
        }

        /// <summary>
        /// Entries are keyed by RegionName; CurrentRegion is not checked against these keys.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ClientElement)element).RegionName;
        }

        public ClientElement this[int idx]
        {
            get { return (ClientElement)BaseGet(idx); }
        }

        /// <summary>
        /// This is an attribute of the collection element itself, not of a Client entry.
        /// </summary>
        [ConfigurationProperty("CurrentRegion")]
        public string CurrentRegion
        {
            get { return (string)this["CurrentRegion"]; }
        }
    }
}
