/*
 * Alert that carries a device snapshot and a response status. Its event_id defaults to a fixed
 * bulk-command response string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.GenericSim;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Alerts;

public class DeviceStateNotification : Alert
{
    [JsonPropertyName("event_id")]
    public string? eventId { get; set; } = "BulkDeviceCommand:RESPONSE";

    [JsonPropertyName("response_status")]
    public string? responseStatus { get; set; }

    [JsonPropertyName("Device")]
    public Device? device { get; set; }

    /// <summary>
    /// Declared here so that serialization uses this type and includes event_id, response_status
    /// and Device.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
}
