/*
 * Alert whose event_id is read and written as an ErrorAlertID, with typed FromJson and ToJson so
 * that field is included.
 */
using Dratavo.Connect.Simulators.Common;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Alerts
{
    public class ErrorAlert : Alert
    {
        [JsonPropertyName("event_id")]
        public ErrorAlertID eventId { get; set; } 

        public static ErrorAlert FromJson(string data) => JsonSerializer.Deserialize<ErrorAlert>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
