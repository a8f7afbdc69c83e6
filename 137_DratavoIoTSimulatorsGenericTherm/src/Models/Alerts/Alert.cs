/*
 * Base JSON model for events sent to subscribers. It maps snake_case wire names onto its
 * properties, and all serialization goes through the shared SerializerSettings. Derived alerts add
 * their own event_id. Required with AllowEmptyStrings means data-annotation validation rejects
 * null but accepts "".
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Alerts
{
    public class Alert
    {
        [JsonPropertyName("event_uuid")]
        [Required(AllowEmptyStrings = true)]
        public string? uuid { get; set; }

        [JsonPropertyName("event_description")]
        public string? description { get; set; }

        [JsonPropertyName("event_type")]
        public EventType eventType { get; set; }

        [JsonPropertyName("subscriber_id")]
        [Required(AllowEmptyStrings = true)]
        public string? subscriberId { get; set; }

        [JsonPropertyName("device_id")]
        public string? deviceId { get; set; }

        [JsonPropertyName("device_type")]
        public string? deviceType { get; set; }

        [JsonPropertyName("timestamp")]
        [Required(AllowEmptyStrings = true)]
        public DateTimeOffset timestamp { get; set; }

        /// <summary>
        /// Returns null for the JSON literal null and throws JsonException on malformed input.
        /// </summary>
        public static Alert? FromJson(string data) => JsonSerializer.Deserialize<Alert>(data, SerializerSettings.Settings);

        /// <summary>
        /// The generic type inferred here is Alert, so properties added by a derived class are not
        /// written when called through this method.
        /// </summary>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
