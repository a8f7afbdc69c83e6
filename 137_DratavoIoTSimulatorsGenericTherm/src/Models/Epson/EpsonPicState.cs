/*
 * Simulated PIC agent state. Each instance gets its own random GUID as its id, and the remaining
 * fields hold fixed placeholder values.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Epson
{
    public class EpsonPicState
    {
        /// <summary>
        /// Every new instance draws a new GUID here, including instances the deserializer creates;
        /// the payload's value then replaces it when present.
        /// </summary>
        [JsonPropertyName("PICAgentID")]
        public string PICAgentID { get; set; } = Guid.NewGuid().ToString();

        [JsonPropertyName("SoftwareVersion")]
        public string SoftwareVersion { get; set; } = "abcd";

        [JsonPropertyName("SystemUpTimeDays")]
        public int SystemUpTimeDays { get; set; }  = 100;

        [JsonPropertyName("PICAgentUpTimeDays")]
        public int PICAgentUpTimeDays { get; set; } = 100;

        [JsonPropertyName("RestartsSinceInstall")]
        public int RestartsSinceInstall { get; set; } = 100;
    }
}
