/*
 * Base reply body holding a success text and an optional Error; fields left null are omitted from
 * the JSON.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.GenericThermal.Models.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Responses
{
    public class Response
    {
        [JsonPropertyName("Success")]
        public string success { get; set; }

        [JsonPropertyName("Error")]
        public Error error { get; set; }

        public static Response FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Response>(data, Common.SerializerSettings.Settings);

        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);
    }
}
