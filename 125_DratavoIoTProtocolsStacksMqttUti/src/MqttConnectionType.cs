/*
 * Four connection kinds; the default zero value is Request.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities
{
    public enum MqttConnectionType
    {
        Request,
        Response,
        Alert,
        Retained
    }
}
