/*
 * Label handling options: automatic measuring, rotation, the media size check, print head check
 * mode and page count, and horizontal and vertical image offsets.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class LabelSettings
    {
        [JsonPropertyName("AutoMeasure")]
        public bool autoMeasure { get; set; } = false;

        /// <summary>
        /// Rotation is a plain int. Nothing here restricts it to particular angles, so any integer
        /// from the JSON is kept as is.
        /// </summary>
        [JsonPropertyName("LabelRotation")]
        public int labelRotation { get; set; } = 90;

        [JsonPropertyName("CheckMediaSize")]
        public bool checkMediaSize { get; set; } = true;

        [JsonPropertyName("HeadCheckMode")]
        public string headCheckMode { get; set; } = "Full";

        [JsonPropertyName("HeadCheckPages")]
        public int headCheckPages { get; set; } = 5;

        [JsonPropertyName("ImageHorizontal")]
        public int imageHorizontal { get; set; } = 5;

        [JsonPropertyName("ImageVertical")]
        public int imageVertical { get; set; } = 10;
    }
}
