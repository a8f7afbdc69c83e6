/*
 * Reports the download failure modes under the same JSON names as DownloadFailureBody, but every
 * field is nullable and has no JsonRequired or Range, so a partial or empty object still
 * deserializes. Whether null fields appear in ToJson output depends on the shared serializer
 * settings.
 */
using Dratavo.Connect.Simulators.Common;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Responses
{
    public class DownloadFailureResponse
    {
        [JsonPropertyName("simulateRecurringFileDownloadFailure")]
        public bool? SimulateRecurringFileDownloadFailure { get; set; }

        [JsonPropertyName("simulateFileDownloadFailureOnceAfterSteps")]
        public int? SimulateFileDownloadFailureOnceAfterSteps { get; set; }

        [JsonPropertyName("simulateFileDownloadTimeoutOnceAfterSteps")]
        public int? SimulateFileDownloadTimeoutOnceAfterSteps { get; set; }

        public static DownloadFailureResponse FromJson(string data) => JsonSerializer.Deserialize<DownloadFailureResponse>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
