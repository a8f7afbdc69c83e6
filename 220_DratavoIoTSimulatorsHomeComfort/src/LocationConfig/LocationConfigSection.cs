/*
 * Exposes a "locations" collection of location elements from application configuration, read
 * through the indexer; serializing the section simply defers to the base configuration behaviour.
 */
using System.Configuration;

namespace Dratavo.IoT.Simulators.HomeComfort.LocationConfig
{
    public class LocationConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("locations", IsDefaultCollection = false)]
        public LocationCollection Locations => (LocationCollection)this["locations"];

        protected override string SerializeSection(ConfigurationElement parentElement, string name, ConfigurationSaveMode saveMode)
        {
            return base.SerializeSection(parentElement, name, saveMode);
        }
    }
}
