/*
 * Runtime counters for the simulated printer, holding fixed defaults until something sets them,
 * and converted to and from JSON through the shared options.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.GenericThermal.Models.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public class Status
    {
        [JsonPropertyName("LabelTaken")]
        public bool? labelTaken { get; set; } = false;

        /// <summary>
        /// Preformatted text, not a duration; nothing in this class computes or updates it.
        /// </summary>
        [JsonPropertyName("Uptime")]
        public string uptime { get; set; } = "35 days, 20h, 27min";

        [JsonPropertyName("RibbonPercent")]
        public double? ribbonPercent { get; set; } = 100;

        [JsonPropertyName("TotalMediaDistance")]
        public double? totalMediaDistance { get; set; } = 5;

        [JsonPropertyName("TotalLabelCount")]
        public double? totalLabelCount { get; set; } = 2;

        [JsonPropertyName("PrinterHeadLife")]
        public double? printerHeadLife { get; set; } = 100;

        [JsonPropertyName("HeadWidth")]
        public double? headWidth { get; set; } = 100;

        public static Status FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Status>(data, Common.SerializerSettings.Settings);

        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);
    }
}
