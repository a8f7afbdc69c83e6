/*
 * Reply to a request, holding its id and a result of any type. The error member is written only
 * when it is not null.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common.MQTT;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra.Model
{
    internal class ZebraResponse : Message
    {
        public string? id;
        public object? result;

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ZebraError? error;
    }
}
