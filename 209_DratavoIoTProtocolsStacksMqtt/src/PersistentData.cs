/*
 * Wrapper for the MQTT client settings that MqttStore saves and loads.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    public class PersistentData
    {
        public MqttSettings ClientSettings { get; set; }
    }
}
