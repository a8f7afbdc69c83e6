/*
 * Event envelope for the result of an Epson operation. It has the same snake_case event fields as
 * Alert, plus the operation id, the operation result and a Resource that can hold any JSON shape.
 * It is written through the shared SerializerSettings.
 */
using Dratavo.IoT.Simulators.Common;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Epson
{
    public class EpsonOperation
    {
        [JsonPropertyName("event_uuid")]
        public string EventUuid { get; set; }

        [JsonPropertyName("event_id")]
        public string? EventId { get; set; }

        [JsonPropertyName("event_description")]
        public string EventDescription { get; set; }

        [JsonPropertyName("event_type")]
        public string EventType { get; set; }

        [JsonPropertyName("subscriber_id")]
        public string SubscriberId { get; set; }

        [JsonPropertyName("device_id")]
        public string? DeviceId { get; set; }

        [JsonPropertyName("device_type")]
        public string DeviceType { get; set; }

        /// <summary>
        /// This is a DateTime, unlike Alert's DateTimeOffset, so the offset written depends on the
        /// value's Kind: Utc adds "Z", and Unspecified writes no offset.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// The C# name differs from the wire name: this property is written as "OperationID".
        /// </summary>
        [JsonPropertyName("OperationID")]
        public string OperationToken { get; set; } = null!;

        [JsonPropertyName("OperationResult")]
        public string OperationResult { get; set; } = null!;

        /// <summary>
        /// A JsonNode lets Resource carry an object, an array or a scalar without a fixed model.
        /// </summary>
        [JsonPropertyName("Resource")]
        public JsonNode? Resource { get; set; } = null!;

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
