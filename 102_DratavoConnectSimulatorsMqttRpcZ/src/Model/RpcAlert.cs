using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common.Mqtt;

namespace Dratavo.Connect.Simulators.MqttRpc.Zebra.Model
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

        /// <summary>
        /// Sent beside params (ZebraAlert data/ErrorCode/ErrorStatus), not inside it.
        /// </summary>
        [JsonIgnore]
        public PrintEvent? Data { get; set; }

        [JsonIgnore]
        public string? ErrorCode { get; set; }

        [JsonIgnore]
        public string? ErrorStatus { get; set; }
    }

    /// <summary>
    /// Print event data sent with a PRINT alert, stamped with the device's unique id.
    /// </summary>
    public class PrintEvent
    {
        [JsonPropertyName("unique_device_identifier")]
        public string? UniqueDeviceIdentifier { get; set; }
    }
}
