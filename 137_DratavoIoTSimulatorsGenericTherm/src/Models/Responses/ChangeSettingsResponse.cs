/*
 * Response model for a settings change. It wraps a Settings object under the JSON name "Settings",
 * and FromJson and ToJson both use the shared SerializerSettings.Settings options, so reading and
 * writing follow the same rules.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.GenericSim;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Responses
{
	public class ChangeSettingsResponse : Response
	{
      [JsonPropertyName("Settings")]
      public Settings settings { get; set; }

      public static ChangeSettingsResponse FromJson(string data)
      {
          return JsonSerializer.Deserialize<ChangeSettingsResponse>(data, SerializerSettings.Settings);
      }
      public string ToJson()
      {
          return JsonSerializer.Serialize(this, SerializerSettings.Settings);
      }
  }
}
