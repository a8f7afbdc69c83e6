/*
 * Response subclass that adds the subscriber uuid under SubscriberUuid. Its own FromJson and
 * ToJson use this type, so that field is read and written.
 */
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.GenericSim;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Responses
{
    public class ChannelResponse : Response
    {
        [JsonPropertyName("SubscriberUuid")]
        public string subscriberUuid { get; set; }

        public static ChannelResponse FromJson(string data) => JsonSerializer.Deserialize<ChannelResponse>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
