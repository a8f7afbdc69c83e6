/*
 * Numeric code and text that fill the error member of a ZebraResponse.
 */
using Dratavo.IoT.Simulators.Common.MQTT;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra.Model
{
    internal class ZebraError : Message
    {
        public int code;
        public string message;
    }
}
