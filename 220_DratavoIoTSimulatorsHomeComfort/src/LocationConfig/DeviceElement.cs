using System.Configuration;

namespace Dratavo.IoT.Simulators.HomeComfort.LocationConfig
{
    /// <summary>
    /// How many devices of one type ("thermostats" or "waterLeakDetectors") a location starts with.
    /// </summary>
    public class DeviceElement : ConfigurationElement
    {
        [ConfigurationProperty("deviceType", IsRequired = true, IsKey = true)]
        public string DeviceType => (string)this["deviceType"];

        [ConfigurationProperty("number", DefaultValue = 1)]
        public int Number => (int)this["number"];
    }
}
