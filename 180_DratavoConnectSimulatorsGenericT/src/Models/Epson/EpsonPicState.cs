/*
 * PIC agent state with a placeholder version and placeholder counters.
 */
namespace Dratavo.Connect.Simulators.GenericThermal.Models.Epson
{
    using System.Text.Json.Serialization;

    public class EpsonPicState
    {
        [JsonPropertyName("PICAgentID")]
        public string PICAgentID { get; set; } = Guid.NewGuid().ToString();

        [JsonPropertyName("SoftwareVersion")]
        public string SoftwareVersion { get; set; } = "abcd";

        [JsonPropertyName("SystemUpTimeDays")]
        public int SystemUpTimeDays { get; set; } = 100;

        [JsonPropertyName("PICAgentUpTimeDays")]
        public int PICAgentUpTimeDays { get; set; } = 100;

        [JsonPropertyName("RestartsSinceInstall")]
        public int RestartsSinceInstall { get; set; } = 100;
    }
}
