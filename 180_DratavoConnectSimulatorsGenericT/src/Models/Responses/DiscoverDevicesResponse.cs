/*
 * Response subclass carrying a list of GeneralInfo entries under GeneralInfo. The list is null,
 * not empty, when the property is absent, and the typed FromJson and ToJson read and write it.
 */
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.GenericSim;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Responses
{
    public class DiscoverDevicesResponse : Response
    {
        [JsonPropertyName("GeneralInfo")]
        public List<GeneralInfo> generalInfo { get; set; }

        public static DiscoverDevicesResponse FromJson(string data) => JsonSerializer.Deserialize<DiscoverDevicesResponse>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
