/*
 * Holds command-handling settings mapped to JSON keys. The two flags default to false, and the
 * command language, alert method and unit of measure are free text with fixed defaults; nothing
 * here limits which values they may take.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    public class CommandSettings
    {
        [JsonPropertyName("ZeroWithSlash")]
        public bool zeroWithSlash { get; set; }

        [JsonPropertyName("LegacyMode")]
        public bool legacyMode { get; set; }

        [JsonPropertyName("CommandLanguage")]
        public string commandLanguage { get; set; } = "ZPL";

        [JsonPropertyName("AlertNotificationMethod")]
        public string alertNotificationMethod { get; set; } = "Email";

        [JsonPropertyName("UnitOfMeasure")]
        public string unitOfMeasure { get; set; } = "Metric";
    }
}
