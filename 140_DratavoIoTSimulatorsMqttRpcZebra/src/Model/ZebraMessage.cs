/*
 * Incoming RPC request: an integer id, a method name and raw params kept as a JsonNode, so each
 * method can read the shape it expects.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common.MQTT;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra.Model
{
    internal class ZebraMessage : Message
    {
        public int id { get; set; }

        [JsonPropertyName("method")]
        public string method { get; set; }

        [JsonPropertyName("params")]
        public JsonNode? parameters { get; set; }
    }
}
