/*
 * Maps a configuration section whose "Services" element is read through the configuration system
 * as a services collection.
 */
using System.Configuration;
using Obvivan.Logging.Aspects;

namespace Zalritro.PSM.Core.Container
{
    public class ServiceContainerConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("Services")]
        public ServicesCollection Services
        {
            get
            {
                // The base indexer returns the parsed element by its property name, cast to the
                // collection type.
                return (ServicesCollection)this["Services"];
            }
        }
    }
}
