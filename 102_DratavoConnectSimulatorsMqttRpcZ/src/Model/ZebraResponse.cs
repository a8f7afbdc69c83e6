/*
 * Reply with a string id, an object result and an error.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common.Mqtt;

namespace Dratavo.Connect.Simulators.MqttRpc.Zebra.Model
{
    internal class ZebraResponse : Message
    {
        public string id;

        public object result;

        /// <summary>
        /// Left out of the output JSON when null.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ZebraError error;
    }
}
