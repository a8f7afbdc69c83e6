/*
 * Describes one configured location: a required key name and a required collection of devices,
 * both stored in the configuration property bag through the indexer. The three constructors let
 * callers set the name alone, the name and devices together, or neither. Serialization and change
 * tracking defer to the base element.
 */
using System.Configuration;
using System.Xml;

namespace Dratavo.IoT.Simulators.HomeComfort.LocationConfig
{
    public class LocationElement : ConfigurationElement
    {
        public LocationElement(string locationName, DeviceCollection deviceCollection)
        {
            LocationName = locationName;
            Devices = deviceCollection;
        }

        /// <summary>
        /// Leaves both properties unset, so the name falls back to its declared default until
        /// assigned.
        /// </summary>
        public LocationElement()
        {
        }

        public LocationElement(string locationName)
        {
            LocationName = locationName;
        }

        /// <summary>
        /// Marked as the element's key, and it reads as "DRATAVO RIL" when no value was given.
        /// </summary>
        [ConfigurationProperty("locationName", DefaultValue = "DRATAVO RIL", IsRequired = true, IsKey = true)]
        public string LocationName
        {
            get
            {
                return (string)this["locationName"];
            }
            set
            {
                this["locationName"] = value;
            }
        }

        [ConfigurationProperty("devices", IsRequired = true)]
        public DeviceCollection Devices
        {
            get
            {
                return ((DeviceCollection)(this["devices"]));
            }
            set
            {
                this["devices"] = value;
            }
        }

        /// <summary>
        /// Both overrides only call the base, so writing and modified-detection work exactly as in
        /// ConfigurationElement.
        /// </summary>
        protected override bool SerializeElement(XmlWriter writer, bool serializeCollectionKey)
        {
            return base.SerializeElement(writer, serializeCollectionKey);
        }

        protected override bool IsModified()
        {
            return base.IsModified();
        }
    }
}
