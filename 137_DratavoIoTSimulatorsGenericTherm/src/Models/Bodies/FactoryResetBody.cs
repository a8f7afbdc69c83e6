/*
 * JSON body for a factory reset, holding an optional configuration string and an optional timeout,
 * serialized through the shared settings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Bodies
{
    public class FactoryResetBody
    {
        [JsonPropertyName("Configuration")]
        public string? configuration { get; set; }

        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        public static FactoryResetBody? FromJson(string data) => JsonSerializer.Deserialize<FactoryResetBody>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
