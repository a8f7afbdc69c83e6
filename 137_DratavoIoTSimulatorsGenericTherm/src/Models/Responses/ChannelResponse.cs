/*
 * Response model carrying a subscriber UUID under the JSON name "SubscriberUuid". FromJson and
 * ToJson both use SerializerSettings.Settings, so a serialized instance reads back under the same
 * rules.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.GenericSim;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Responses
{
	public class ChannelResponse : Response
	{
      [JsonPropertyName("SubscriberUuid")]
      public String subscriberUuid { get; set; }

      public static ChannelResponse FromJson(string data)
      {
          return JsonSerializer.Deserialize<ChannelResponse>(data, SerializerSettings.Settings);
      }
      public string ToJson()
      {
          return JsonSerializer.Serialize(this, SerializerSettings.Settings);
      }
  }
}
