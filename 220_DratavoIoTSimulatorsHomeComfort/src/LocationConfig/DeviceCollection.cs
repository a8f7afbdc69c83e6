using System.Configuration;

namespace Dratavo.IoT.Simulators.HomeComfort.LocationConfig
{
    /// <summary>
    /// The "device" elements of a location, keyed by device type.
    /// </summary>
    [ConfigurationCollection(typeof(DeviceElement), AddItemName = "device")]
    public class DeviceCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Index is document order.
        /// </summary>
        public DeviceElement this[int index] => (DeviceElement)BaseGet(index);

        protected override ConfigurationElement CreateNewElement()
        {
            return new DeviceElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // A second device element with the same DeviceType in one location is rejected as a
            // duplicate entry.
            return ((DeviceElement)element).DeviceType;
        }
    }
}
