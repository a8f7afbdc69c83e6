/*
 * Holds the printer configuration of a device, each value nullable with a preset default.
 * Device.UpdateSettings copies every non-null property of an incoming Settings onto the current
 * one, so only a value sent as null leaves the current setting unchanged. A Settings built by
 * FromJson from partial input, such as only Darkness, still carries the defaults for the rest,
 * like PrintSpeed 100, and UpdateSettings copies those as well.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public class Settings
    {
        [JsonPropertyName("Darkness")]
        public double? darkness { get; set; } = 50;

        [JsonPropertyName("PrintSpeed")]
        public double? printSpeed { get; set; } = 100;

        [JsonPropertyName("LabelLength")]
        public double? labelLength { get; set; } = 100;

        [JsonPropertyName("LabelWidth")]
        public double? labelWidth { get; set; } = 100;

        [JsonPropertyName("SensorMark")]
        public SettingsSensorMark? sensorMark { get; set; } = SettingsSensorMark.MARKI;

        [JsonPropertyName("FeedSpeed")]
        public double? feedSpeed { get; set; } = 1;

        [JsonPropertyName("PowerOffTimeout")]
        public double? powerOffTimeout { get; set; } = 30;

        [JsonPropertyName("ShutDownTemperatureMax")]
        public double? shutDownTemperatureMax { get; set; } = 60;

        [JsonPropertyName("ShutDownTemperatureMin")]
        public double? shutDownTemperatureMin { get; set; } = -30;

        [JsonPropertyName("HeadResolution")]
        public double? headResolution { get; set; } = 300;

        [JsonPropertyName("EnableUserLabel")]
        public bool? enableUserLabel { get; set; } = false;

        [JsonPropertyName("UsePeeler")]
        public bool? usePeeler { get; set; } = false;

        [JsonPropertyName("RibbonActive")]
        public bool? ribbonActive { get; set; } = false;

        [JsonPropertyName("RfidEnabled")]
        public bool? rfidEnabled { get; set; } = false;

        public static Settings FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Settings>(data, Common.SerializerSettings.Settings);

        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);
    }
}
