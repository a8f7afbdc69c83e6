/*
 * Holds label printing settings: label size in millimetres, media and ribbon options, speed,
 * darkness, and two nested parts for image size and advanced options. Unlike Interface's sections,
 * Image and Advanced are created by their initializers, so a deserialized object keeps them when
 * the JSON omits those keys.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    public class Printing
    {
        [JsonPropertyName("labelWidth-mm")] public int LabelWidthMm { get; set; } = 100;

        [JsonPropertyName("labelLength-mm")] public int LabelLengthMm { get; set; } = 100;

        /// <summary>
        /// Backfeed mode and sensor type are free strings defaulting to "NONE"; nothing here limits
        /// their values.
        /// </summary>
        [JsonPropertyName("backfeed")] public string BackfeedMode { get; set; } = "NONE";

        [JsonPropertyName("ribbonNearEnd")] public bool RibbonNearEnd { get; set; } = true;

        [JsonPropertyName("autoMode")] public bool AutoMode { get; set; } = true;

        [JsonPropertyName("sensorType")] public string SensorType { get; set; } = "NONE";

        [JsonPropertyName("labelAutoMeasure")] 
        public bool LabelAutoMeasure { get; set; } = true;

        [JsonPropertyName("ribbonEnable")] public bool RibbonEnable { get; set; } = true;

        [JsonPropertyName("printingMode")] public string PrintingMode { get; set; } = "CONTINUOUS";

        [JsonPropertyName("speed")] public int Speed { get; set; } = 127;

        [JsonPropertyName("darknessLvl")] public int DarknessLvl { get; set; } = 50;

        [JsonPropertyName("darknessRange")]
        public string DarknessRange { get; set; } = "A";

        [JsonPropertyName("darkness")] public int Darkness { get; set; } = 10;

        /// <summary>
        /// An explicit JSON null replaces this instance with null.
        /// </summary>
        [JsonPropertyName("image")] public PrintingImage Image { get; set; } = new();

        [JsonPropertyName("advanced")] public AdvancedPrinting Advanced { get; set; } = new();
    }

    public class PrintingImage
    {
        [JsonPropertyName("vertical-mm")] public int VerticalMm { get; set; } = 100;

        [JsonPropertyName("horizontal-mm")] public int HorizontalMm { get; set; } = 100;
    }
}
