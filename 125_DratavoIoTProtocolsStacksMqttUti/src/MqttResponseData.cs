/*
 * Carries one received MQTT message: its topic, raw payload bytes and retained flag.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities
{
#nullable enable
    public record struct MqttResponseData(string? Topic, byte[]? Message, bool IsRetainedMessage);
}
