/*
 * Has the same event fields as the error alert, but the event type defaults to NOTIFY. FromJson
 * and ToJson use the shared SerializerSettings.Settings options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia.DTO
{
    public class NotificationAlert : Alert
    {
        [JsonPropertyName("event_id")]
        public string? EventId { get; set; }
        [JsonPropertyName("event_type")]
        public string? eventType { get; set; } = "NOTIFY";

        public static NotificationAlert FromJson(string data) => JsonSerializer.Deserialize<NotificationAlert>(data, SerializerSettings.Settings);
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }

}
