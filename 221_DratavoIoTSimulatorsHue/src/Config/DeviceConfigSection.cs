using System.Configuration;

namespace Dratavo.IoT.Simulators.Hue.Config
{
    /// <summary>
    /// The "deviceConfig" section: under "deviceTypes", one element per light type with the number
    /// of lights to make.
    /// </summary>
    public class DeviceConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("deviceTypes", IsDefaultCollection = false)]
        public DeviceCollection DeviceTypes => (DeviceCollection)this["deviceTypes"];
    }

    [ConfigurationCollection(typeof(DeviceElement))]
    public class DeviceCollection : ConfigurationElementCollection
    {
        public DeviceElement this[int index] => (DeviceElement)BaseGet(index);

        protected override ConfigurationElement CreateNewElement()
        {
            return new DeviceElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((DeviceElement)element).Name;
        }
    }
}
