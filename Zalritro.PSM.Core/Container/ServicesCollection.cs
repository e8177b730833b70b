/*
 * Turns configuration child tags named Service into ServiceElement objects keyed by Name, so the
 * configuration system creates, recognises and indexes entries through these overrides.
 */
using PostSharp.Patterns.Diagnostics;
using System.Configuration;

namespace Zalritro.PSM.Core.Container
{
    [ConfigurationCollection(typeof(ServiceElement), CollectionType = ConfigurationElementCollectionType.BasicMapAlternate)]
    public class ServicesCollection : ConfigurationElementCollection
    {
        [Log]
        public ServicesCollection()
        {
        }

        [Log]
        protected override string ElementName
        {
            get { return "Service"; }
        }

        /// <summary>
        /// Matches the attribute's type, so entries appear directly as Service tags rather than as
        /// add or remove directives.
        /// </summary>
        [Log]
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMapAlternate; }
        }

        /// <summary>
        /// Basic map collections use this exact, case-sensitive check to decide which child tags
        /// are entries.
        /// </summary>
        [Log]
        protected override bool IsElementName(string elementName)
        {
            return (elementName == "Service");
        }

        [Log]
        protected override ConfigurationElement CreateNewElement()
        {
            return new ServiceElement();
        }
        /// <summary>
        /// Entries with equal Name strings produce the same key.
        /// </summary>
        [Log]
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ServiceElement)element).Name;
        }

        [Log]
        public ServiceElement this[int idx]
        {
            get { return (ServiceElement)BaseGet(idx); }
        }

    }
}
