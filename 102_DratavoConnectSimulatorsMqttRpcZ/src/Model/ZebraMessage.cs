/*
 * Incoming RPC request with an integer id, a method name and parameters.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common.Mqtt;

namespace Dratavo.Connect.Simulators.MqttRpc.Zebra.Model
{
    // ReSharper disable once InconsistentNaming
    internal class ZebraMessage : Message
    {
        public int id { get; set; }

        [JsonPropertyName("method")]
        public string method { get; set; }

        /// <summary>
        /// Kept as an untyped JsonNode, so any JSON shape under "params" is accepted without a
        /// fixed type.
        /// </summary>
        [JsonPropertyName("params")]
        public JsonNode parameters { get; set; }
    }
}
