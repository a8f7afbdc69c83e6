/*
 * Alert whose event_id is a NotificationAlertID. FromJson and ToJson are redeclared so the
 * serializer's type argument is this class and event_id is written.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Alerts
{
    public class NotificationAlert : Alert
    {
        [JsonPropertyName("event_id")]
        public NotificationAlertID eventId { get; set; }

        public static new NotificationAlert? FromJson(string data) => JsonSerializer.Deserialize<NotificationAlert>(data, SerializerSettings.Settings);

        public new string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
