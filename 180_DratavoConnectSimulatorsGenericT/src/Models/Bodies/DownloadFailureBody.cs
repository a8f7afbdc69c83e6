/*
 * Request body that sets the simulated file download failure modes: a recurring-failure flag, plus
 * optional step counts for a one-time failure and a one-time timeout.
 */
using Dratavo.Connect.Simulators.Common;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Bodies
{
    public class DownloadFailureBody
    {
        /// <summary>
        /// JsonRequired makes deserialization throw when this property is absent, instead of
        /// silently leaving it false.
        /// </summary>
        [JsonRequired]
        [JsonPropertyName("simulateRecurringFileDownloadFailure")]
        public bool SimulateRecurringFileDownloadFailure { get; set; }

        /// <summary>
        /// Range runs only under model validation and passes null, so an omitted count is accepted
        /// while a negative one fails.
        /// </summary>
        [Range(0, Int32.MaxValue)]
        [JsonPropertyName("simulateFileDownloadFailureOnceAfterSteps")]
        public int? SimulateFileDownloadFailureOnceAfterSteps { get; set; }

        [Range(0, Int32.MaxValue)]
        [JsonPropertyName("simulateFileDownloadTimeoutOnceAfterSteps")]
        public int? SimulateFileDownloadTimeoutOnceAfterSteps { get; set; }

        public static DownloadFailureBody FromJson(string data) => JsonSerializer.Deserialize<DownloadFailureBody>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
