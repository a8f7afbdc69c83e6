using Microsoft.Extensions.Configuration;

namespace Dratavo.IoT.Simulators.MQTT.RFID
{
    /// <summary>
    /// Configuration class for MQTT RFID simulator settings.
    /// </summary> 
    public class MqttRfdConfig
    {
        /// <summary>
        /// Gets or sets the number of RFID devices.
        /// </summary>
        [ConfigurationKeyName("numberOfRfidDevices")]
        public int NumberOfRfidDevices { get; set; }

        /// <summary>
        /// Gets or sets the number of RFID V2 devices.
        /// </summary>
        [ConfigurationKeyName("numberOfRfidV2Devices")]
        public int NumberOfRfidV2Devices { get; set; }
    }
}
