/*
 * Alert that carries a device snapshot and a response status, with event_id defaulting to the bulk
 * device command response value.
 */
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.GenericSim;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Alerts
{
    public class DeviceStateNotification : Alert
    {
        [JsonPropertyName("event_id")]
        public string eventId { get; set; } = "BulkDeviceCommand:RESPONSE";

        [JsonPropertyName("response_status")]
        public string responseStatus { get;set; }

        [JsonPropertyName("Device")]
        public Device device { get; set; }

        /// <summary>
        /// Hides rather than overrides Alert.ToJson, so a call through an Alert reference writes
        /// only the base fields.
        /// </summary>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
