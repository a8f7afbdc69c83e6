/*
 * Response model listing discovered devices as GeneralInfo entries under the JSON name
 * "GeneralInfo". FromJson and ToJson share SerializerSettings.Settings, so parsing and writing
 * follow the same naming and conversion rules.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.GenericSim;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Responses
{
	public class DiscoverDevicesResponse : Response
	{
      [JsonPropertyName("GeneralInfo")]
      public List<GeneralInfo> generalInfo { get; set; }

      public static DiscoverDevicesResponse FromJson(string data)
      {
          return JsonSerializer.Deserialize<DiscoverDevicesResponse>(data, SerializerSettings.Settings);
      }

      public string ToJson()
      {
          return JsonSerializer.Serialize(this, SerializerSettings.Settings);
      }
  }
}
