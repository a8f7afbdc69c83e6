/*
 * Alert whose event_id is an ErrorAlertID. FromJson and ToJson are redeclared with new so that
 * serialization includes event_id.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Alerts
{
    public class ErrorAlert : Alert
    {
        [JsonPropertyName("event_id")]
        public ErrorAlertID eventId { get; set; }

        public static new ErrorAlert? FromJson(string data) => JsonSerializer.Deserialize<ErrorAlert>(data, SerializerSettings.Settings);

        public new string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
