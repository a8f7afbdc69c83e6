/*
 * Request body that configures simulated file download faults: a mandatory recurring-failure flag
 * and optional step counts for a single failure or a single timeout.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Bodies
{
    public class DownloadFailureBody
    {
        /// <summary>
        /// JsonRequired makes deserialization throw when this property is absent, even though false
        /// is a valid value.
        /// </summary>
        [JsonRequired]
        [JsonPropertyName("simulateRecurringFileDownloadFailure")]
        public bool SimulateRecurringFileDownloadFailure { get; set; }

        /// <summary>
        /// The Range check rejects negative values. A null value passes, because RangeAttribute
        /// treats null as valid.
        /// </summary>
        [Range(0, int.MaxValue)]
        [JsonPropertyName("simulateFileDownloadFailureOnceAfterSteps")]
        public int? SimulateFileDownloadFailureOnceAfterSteps { get; set; }

        [Range(0, int.MaxValue)]
        [JsonPropertyName("simulateFileDownloadTimeoutOnceAfterSteps")]
        public int? SimulateFileDownloadTimeoutOnceAfterSteps { get; set; }

        public static DownloadFailureBody? FromJson(string data) => JsonSerializer.Deserialize<DownloadFailureBody>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
