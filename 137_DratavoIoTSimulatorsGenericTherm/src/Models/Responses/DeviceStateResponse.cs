/*
 * Reply that adds the full device state to a Response. FromJson and ToJson hide the base methods
 * with new, so a call through a Response-typed reference serializes as Response and drops Device.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.GenericThermal.Models.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Responses
{
    public class DeviceStateResponse : Response
    {
        [JsonPropertyName("Device")]
        public Device device { get; set; }

        public new static DeviceStateResponse FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<DeviceStateResponse>(data, Common.SerializerSettings.Settings);

        public new string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);
    }
}
