/*
 * Front-panel input options: the feed button state and input mode as strings, plus a non-nullable
 * flag for the RF button.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class InputSettings
    {
        [JsonPropertyName("FeedButton")]
        public string feedButton { get; set; } = "Enabled";

        [JsonPropertyName("InputMode")]
        public string inputMode { get; set; } = "Touch";

        [JsonPropertyName("RFButtonEnable")]
        public bool rFButtonEnable { get; set; } = true;
    }
}
