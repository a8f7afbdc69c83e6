/*
 * Holds label and font emulation settings mapped to JSON keys. Every property is a string with a
 * fixed default, including values that look like numbers or flags.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    public class EmulationSettings
    {
        [JsonPropertyName("ColumnEmulation")]
        public string columnEmulation { get; set; } = "Enabled";

        [JsonPropertyName("FontEmulation")]
        public string fontEmulation { get; set; } = "Default";

        [JsonPropertyName("SOPEmulation")]
        public string sopEmulation { get; set; } = "Standard";

        /// <summary>
        /// labelRotation ("0") and scaleableFontCache ("True") are strings, not int or bool, so any
        /// test on them compares text, and "true" does not equal "True" under ordinal comparison.
        /// </summary>
        [JsonPropertyName("LabelRotation")]
        public string labelRotation { get; set; } = "0";

        [JsonPropertyName("LabelStoreMode")]
        public string labelStoreMode { get; set; } = "Memory";

        [JsonPropertyName("UserLabelMode")]
        public string userLabelMode { get; set; } = "Auto";

        [JsonPropertyName("FormatAttributes")]
        public string formatAttributes { get; set; } = "Standard";

        [JsonPropertyName("ScaleableFontCache")]
        public string scaleableFontCache { get; set; } = "True";

        [JsonPropertyName("DoubleByteSymbols")]
        public string doubleByteSymbols { get; set; } = "Enabled";

        [JsonPropertyName("SingleByteSymbols")]
        public string singleByteSymbols { get; set; } = "Enabled";
    }
}
