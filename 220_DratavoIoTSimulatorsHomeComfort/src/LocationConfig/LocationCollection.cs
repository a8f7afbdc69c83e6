using System.Configuration;

namespace Dratavo.IoT.Simulators.HomeComfort.LocationConfig
{
    /// <summary>
    /// The "location" elements of the section, keyed by location name.
    /// </summary>
    [ConfigurationCollection(typeof(LocationElement), AddItemName = "location")]
    public class LocationCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Index is document order.
        /// </summary>
        public LocationElement this[int index] => (LocationElement)BaseGet(index);

        protected override ConfigurationElement CreateNewElement()
        {
            return new LocationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // A second location element with the same LocationName is rejected as a duplicate
            // entry.
            return ((LocationElement)element).LocationName;
        }
    }
}
