/*
 * Alert whose event_id is a NotificationAlertID. Its own FromJson and ToJson use this subclass
 * type, so that field is read and written along with the base ones.
 */
using Dratavo.Connect.Simulators.Common;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Alerts
{
    public class NotificationAlert : Alert
    {
        [JsonPropertyName("event_id")]
        public NotificationAlertID eventId { get; set; }

        public static NotificationAlert FromJson(string data) => JsonSerializer.Deserialize<NotificationAlert>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
