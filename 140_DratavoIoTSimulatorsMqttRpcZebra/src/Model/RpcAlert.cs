using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common.MQTT;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra.Model
{
    /// <summary>
    /// Alert parameters carried in a ZebraAlert; every field is an optional string under its
    /// snake_case JSON name.
    /// </summary>
    public class RpcAlert : Alert
    {
        [JsonPropertyName("condition_id")]
        public string? Condition_Id { get; set; }

        [JsonPropertyName("condition_state")]
        public string? Condition_State { get; set; }

        [JsonPropertyName("type_id")]
        public string? Type_Id { get; set; }

        [JsonPropertyName("time_stamp")]
        public string? Time_Stamp { get; set; }
    }
}
