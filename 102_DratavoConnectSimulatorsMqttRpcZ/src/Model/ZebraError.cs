/*
 * Error body with an integer code and a message text.
 */
using Dratavo.Connect.Simulators.Common.Mqtt;

namespace Dratavo.Connect.Simulators.MqttRpc.Zebra.Model
{
    internal class ZebraError : Message
    {
        public int code;
        public string message;
    }
}
