/*
 * Warning flags of the device state, each independent and false by default. Because the flags are
 * nullable, one set to null is left out of ToJson output, and one missing from FromJson input
 * comes back as false from its initializer rather than as null. Null and false therefore differ
 * only in memory and in outgoing JSON.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.GenericThermal.Models.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public class Warning
    {
        [JsonPropertyName("UnknownHead")]
        public bool? unknownHead { get; set; } = false;

        [JsonPropertyName("HeadError")]
        public bool? headError { get; set; } = false;

        [JsonPropertyName("CleanReqHead")]
        public bool? cleanReqHead { get; set; } = false;

        [JsonPropertyName("ChangeReqPlaten")]
        public bool? changeReqPlaten { get; set; } = false;

        [JsonPropertyName("ChangeReqCutter")]
        public bool? changeReqCutter { get; set; } = false;

        [JsonPropertyName("ChangeBattery")]
        public bool? changeBattery { get; set; } = false;

        [JsonPropertyName("BufferNearFull")]
        public bool? bufferNearFull { get; set; } = false;

        [JsonPropertyName("ChassisDamage")]
        public bool? chassisDamage { get; set; } = false;

        [JsonPropertyName("RibbonNearStop")]
        public bool? ribbonNearStop { get; set; } = false;

        [JsonPropertyName("RibbonReachedEnd")]
        public bool? ribbonReachedEnd { get; set; } = false;

        public static Warning FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Warning>(data, Common.SerializerSettings.Settings);

        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);
    }
}
