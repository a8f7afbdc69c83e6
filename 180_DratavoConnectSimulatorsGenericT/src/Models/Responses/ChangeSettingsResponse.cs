/*
 * Response subclass that adds a Settings object under Settings. FromJson and ToJson are declared
 * on this type so the serializer reads and writes that field.
 */
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.GenericSim;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Responses
{
    public class ChangeSettingsResponse : Response
    {
        [JsonPropertyName("Settings")]
        public Settings settings { get; set; }

        public static ChangeSettingsResponse FromJson(string data) => JsonSerializer.Deserialize<ChangeSettingsResponse>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
