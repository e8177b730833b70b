/*
 * Defines one configuration entry with a required Name, kept in the base element's property bag
 * and used by the collection as its key.
 */
using PostSharp.Patterns.Diagnostics;
using System.Configuration;

namespace Zalritro.PSM.Core.Container
{
    public class ServiceElement : ConfigurationElement
    {
        [Log]
        public ServiceElement()
        {
        }

        [ConfigurationProperty("Name", DefaultValue = "", IsKey = true, IsRequired = true)]
        [Log]
        public string Name
        {
            get { return (string)base["Name"]; }
            set { base["Name"] = value; }
        }
    }
}
