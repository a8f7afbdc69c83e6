/*
 * Device behaviour settings, all held as strings. This includes values that read as numbers, such
 * as the retry count, void distance, host timeout, script time and sensor threshold.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class GeneralSettings
    {
        [JsonPropertyName("EscSequences")]
        public string escSequences { get; set; } = "Standard";

        [JsonPropertyName("FaultHandlingLevel")]
        public string faultHandlingLevel { get; set; } = "Medium";

        /// <summary>
        /// Numeric-looking values are strings, so the JSON must carry them quoted, as "3". A bare 3
        /// fails by default, because System.Text.Json does not convert JSON numbers into string
        /// properties.
        /// </summary>
        [JsonPropertyName("FaultHandlingRetryCount")]
        public string faultHandlingRetryCount { get; set; } = "3";

        [JsonPropertyName("FaultHandlingVoidDistance")]
        public string faultHandlingVoidDistance { get; set; } = "5";
        [JsonPropertyName("HostTimeout")]
        public string hostTimeout { get; set; } = "30";

        [JsonPropertyName("ImagingMode")]
        public string imagingMode { get; set; } = "Auto";

        [JsonPropertyName("EncryptedFileAlgorithm")]
        public string encryptedFileAlgorithm { get; set; } = "AES-256";

        [JsonPropertyName("PeriodicScriptName")]
        public string periodicScriptName { get; set; } = "maintenance.sh";

        [JsonPropertyName("PeriodicScriptTime")]
        public string periodicScriptTime { get; set; } = "1";

        [JsonPropertyName("RunOnceScript")]
        public string runOnceScript { get; set; } = "setup.sh";

        [JsonPropertyName("StartupConfig")]
        public string startupConfig { get; set; } = "Default";

        [JsonPropertyName("StartupScript")]
        public string startupScript { get; set; } = "boot.sh";

        /// <summary>
        /// This is separate from GeneralInfo.manufacturer, even though it uses the same key name.
        /// It sits one level deeper, under General, and nothing here keeps the two in step.
        /// </summary>
        [JsonPropertyName("Manufacturer")]
        public string manufacturer { get; set; } = "Honeywell";

        [JsonPropertyName("PresentSensorThreshold")]
        public string presentSensorThreshold { get; set; } = "10";
    }
}
