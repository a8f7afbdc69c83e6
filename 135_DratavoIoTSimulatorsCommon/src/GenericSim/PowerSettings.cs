/*
 * Power management options, mostly held as strings even where the value is a number or a boolean,
 * plus two int timers.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class PowerSettings
    {
        [JsonPropertyName("LegacyMode")]
        public bool legacyMode { get; set; } = false;

        /// <summary>
        /// This is a string, not a bool, so the JSON must send it quoted. A bare true fails by
        /// default, because System.Text.Json does not turn JSON booleans into strings.
        /// </summary>
        [JsonPropertyName("PowerButtonEnable")]
        public string powerButtonEnable { get; set; } = "True";

        [JsonPropertyName("PowerDownTime")]
        public string powerDownTime { get; set; } = "5";

        [JsonPropertyName("SleepTime")]
        public string sleepTime { get; set; } = "10";

        [JsonPropertyName("RFPowerDownTimeout")]
        public string rFPowerDownTimeout { get; set; } = "15";

        [JsonPropertyName("ShutdownTempHigh")]
        public string shutdownTempHigh { get; set; } = "80";

        [JsonPropertyName("ShutdownTempLow")]
        public string shutdownTempLow { get; set; } = "-10";

        /// <summary>
        /// powerSleepTimer and powerShutdownTimer are ints, unlike sleepTime and powerDownTime
        /// above. The two pairs are separate fields, and nothing here keeps them in step.
        /// </summary>
        [JsonPropertyName("PowerSleepTimer")]
        public int powerSleepTimer { get; set; } = 10;

        [JsonPropertyName("PowerShutdownTimer")]
        public int powerShutdownTimer { get; set; } = 60;
    }
}
