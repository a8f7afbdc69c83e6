/*
 * Holds the current download failure simulation settings so they can be reported; unlike the
 * sibling responses, it does not derive from Response. Every property is nullable.
 * FailureSettingsService leaves a property null when that failure kind has no configuration.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Responses
{
	public class DownloadFailureResponse
	{
      [JsonPropertyName("simulateRecurringFileDownloadFailure")]
      public bool? SimulateRecurringFileDownloadFailure { get; set; }


      [JsonPropertyName("simulateFileDownloadFailureOnceAfterSteps")]
      public int? SimulateFileDownloadFailureOnceAfterSteps { get; set; }


      [JsonPropertyName("simulateFileDownloadTimeoutOnceAfterSteps")]
      public int? SimulateFileDownloadTimeoutOnceAfterSteps { get; set; }


      public static DownloadFailureResponse FromJson(string data)
      {
          return JsonSerializer.Deserialize<DownloadFailureResponse>(data, SerializerSettings.Settings);
      }
      public string ToJson()
      {
          return JsonSerializer.Serialize(this, SerializerSettings.Settings);
      }
  }
}
