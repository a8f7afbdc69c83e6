/*
 * Body for a factory reset, holding a configuration string and an optional timeout. Both stay null
 * when absent, and FromJson and ToJson go through the shared serializer settings.
 */
using Dratavo.Connect.Simulators.Common;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Bodies
{
    public class FactoryResetBody
    {
        [JsonPropertyName("Configuration")]
        public string configuration { get; set; }

        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        public static FactoryResetBody FromJson(string data) => JsonSerializer.Deserialize<FactoryResetBody>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
