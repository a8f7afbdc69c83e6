/*
 * Extends Alert with an event id and an event type, written as event_id and event_type. The event
 * type starts as ERROR unless the JSON or a caller sets another.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia.DTO
{
    public class ErrorAlert : Alert
    {
        [JsonPropertyName("event_id")]
        public string? EventId { get; set; }
        [JsonPropertyName("event_type")]
        public string? eventType { get; set; } = "ERROR";

        public static ErrorAlert FromJson(string data) => JsonSerializer.Deserialize<ErrorAlert>(data, SerializerSettings.Settings);
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
