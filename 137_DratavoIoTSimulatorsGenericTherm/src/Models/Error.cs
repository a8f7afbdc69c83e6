/*
 * Error payload pairing an ErrorId with a message; both start null and are omitted from ToJson
 * output until set, and errorId is written by its enum name.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.GenericThermal.Models.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public class Error
    {
        [JsonPropertyName("ErrorId")]
        public ErrorId? errorId { get; set; }

        [JsonPropertyName("ErrorMessage")]
        public string errorMessage { get; set; }

        public static Error FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Error>(data, Common.SerializerSettings.Settings);

        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);
    }
}
