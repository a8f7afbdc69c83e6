using Microsoft.Extensions.Configuration;

namespace Dratavo.IoT.Simulators.MQTT.RFID
{
    /// <summary>
    /// Represents the configuration settings for the MQTT RPC client.
    /// Contains properties to specify the number of ZQ and ZD devices
    /// that the simulator should simulate.
    /// </summary>
    public class MqttRpcConfig
    {
        /// <summary>
        /// Gets or sets the number of ZQ devices that the simulator should simulate.
        /// </summary>
        /// <value>
        /// An integer specifying how many ZQ device instances should be created.
        /// </value>
        [ConfigurationKeyName("numberOfZQDevices")]
        public int NumberOfZQDevices { get; set; }

        /// <summary>
        /// Gets or sets the number of ZD devices that the simulator should simulate.
        /// </summary>
        /// <value>
        /// An integer specifying how many ZD device instances should be created.
        /// </value>
        [ConfigurationKeyName("numberOfZDDevices")]
        public int NumberOfZDDevices { get; set; }
    }
}
