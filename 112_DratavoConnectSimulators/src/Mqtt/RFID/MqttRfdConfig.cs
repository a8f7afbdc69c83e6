/*
 * Holds how many simulated RFID and RFID V2 devices to create, bound from camelCase configuration
 * keys.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Simulators.Mqtt.RFID
{
    public class MqttRfdConfig
    {
        [ConfigurationKeyName("numberOfRfidDevices")]
        public int NumberOfRfidDevices { get; set; }

        [ConfigurationKeyName("numberOfRfidV2Devices")]
        public int NumberOfRfidV2Devices { get; set; }
    }
}
