/*
 * Shared JSON shape of an alert event. Snake_case wire names map to the properties, and the static
 * FromJson and instance ToJson convert through the common SerializerSettings.
 */
using Dratavo.Connect.Simulators.Common;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Alerts
{
    public class Alert
    {
        [JsonPropertyName("event_uuid")]
        [Required(AllowEmptyStrings = true)]
        public string uuid { get; set; }

        [JsonPropertyName("event_description")]
        public string description { get; set; }

        [JsonPropertyName("event_type")]
        public EventType eventType { get; set; }

        [JsonPropertyName("subscriber_id")]
        [Required(AllowEmptyStrings = true)]
        public string subscriberId { get; set; }

        [JsonPropertyName("device_id")]
        public string deviceId { get; set; }

        [JsonPropertyName("device_type")]
        public string deviceType { get; set; }

        [JsonPropertyName("timestamp"), Required(AllowEmptyStrings = true)]
        public DateTimeOffset timestamp { get; set; }

        public static Alert FromJson(string data) => JsonSerializer.Deserialize<Alert>(data, SerializerSettings.Settings);

        /// <summary>
        /// Serialize takes its type from the static type of this, so only Alert's properties are
        /// written; subclasses declare their own ToJson to include theirs.
        /// </summary>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
