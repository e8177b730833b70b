/*
 * Lets a configuration section hold a list of ClientElement entries written as repeated child
 * tags, and exposes them by position through an integer indexer.
 */
using System.Configuration;

namespace Zalritro.RPM.Client.Factory
{
    [ConfigurationCollection(typeof(ClientElement), CollectionType = ConfigurationElementCollectionType.BasicMapAlternate)]
    public partial class ClientsCollection : ConfigurationElementCollection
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
        /// The comparison is case-sensitive, so a tag spelled "client" is not taken as a collection
        /// item.
        /// </summary>
        protected override bool IsElementName(string elementName)
        {
            return elementName == ELEMENT_NAME;
        }

        public ClientElement this[int idx]
        {
            get { return (ClientElement)BaseGet(idx); }
        }
    }
}
