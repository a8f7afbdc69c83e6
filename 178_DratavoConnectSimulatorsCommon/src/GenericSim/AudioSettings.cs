/*
 * Holds audio settings mapped to PascalCase JSON keys, with a default for each key that is absent.
 * The buzzer state is kept as text such as "Enabled" rather than as a flag.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    public class AudioSettings
    {
        [JsonPropertyName("BeepCtrlDuration")]
        public int beepCtrlDuration { get; set; } = 100;

        [JsonPropertyName("BeepCtrlQuantity")]
        public int beepCtrlQuantity { get; set; } = 3;

        [JsonPropertyName("Buzzer")]
        public string buzzer { get; set; } = "Enabled";

        [JsonPropertyName("ChargerBeepEnable")]
        public bool chargerBeepEnable { get; set; } = true;

        [JsonPropertyName("AudioVolume")]
        public int audioVolume { get; set; } = 50;
    }
}
