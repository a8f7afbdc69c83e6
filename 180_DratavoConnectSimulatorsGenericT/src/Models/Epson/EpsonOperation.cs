/*
 * Operation event payload. The first seven fields use the same JSON names as Alert, but as plain
 * strings and a DateTime. They are followed by the operation id, the result and an optional raw
 * JSON resource.
 */
using Dratavo.Connect.Simulators.Common;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Epson
{
    public class EpsonOperation
    {
        [JsonPropertyName("event_uuid")]
        public string EventUuid { get; set; }

        [JsonPropertyName("event_id")]
        public string EventId { get; set; }

        [JsonPropertyName("event_description")]
        public string EventDescription { get; set; }

        [JsonPropertyName("event_type")]
        public string EventType { get; set; }

        [JsonPropertyName("subscriber_id")]
        public string SubscriberId { get; set; }

        [JsonPropertyName("device_id")]
        public string DeviceId { get; set; }

        [JsonPropertyName("device_type")]
        public string DeviceType { get; set; }

        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// The property is named OperationToken, but its JSON name is OperationID.
        /// </summary>
        [JsonPropertyName("OperationID")]
        public string OperationToken { get; set; }

        [JsonPropertyName("OperationResult")]
        public string OperationResult { get; set; }

        /// <summary>
        /// Held as an untyped JsonNode, so any JSON shape passes through unchanged; it is null when
        /// absent.
        /// </summary>
        [JsonPropertyName("Resource")]
        public JsonNode? Resource { get; set; }

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
