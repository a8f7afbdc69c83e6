/*
 * Holds simulator settings that the configuration binder fills from camelCase keys via
 * ConfigurationKeyName.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Simulators.Mqtt
{
    public class MqttRpcConfig
    {
        [ConfigurationKeyName("numberOfZQDevices")]
        public int NumberOfZQDevices { get; set; }

        [ConfigurationKeyName("numberOfZDDevices")]
        public int NumberOfZDDevices { get; set; }

        /// <summary>
        /// If the key is absent, binding leaves the "event" default in place; missing counts stay
        /// 0.
        /// </summary>
        [ConfigurationKeyName("eventTopic")]
        public string EventTopic { get; set; } = "event";
    }
}
