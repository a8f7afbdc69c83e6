using System.Configuration;

namespace Dratavo.IoT.Simulators.Hue.Config
{
    /// <summary>
    /// One light type ("Dimmable light", "Extended color light") and how many lights of it to make.
    /// </summary>
    public class DeviceElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get
            {
                return (string)this["name"];
            }
            set
            {
                this["name"] = value;
            }
        }

        [ConfigurationProperty("number", DefaultValue = 0)]
        public int Number
        {
            get
            {
                return (int)this["number"];
            }
            set
            {
                this["number"] = value;
            }
        }
    }
}
