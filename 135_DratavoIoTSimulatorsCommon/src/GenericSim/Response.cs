/*
 * A reply envelope with a success string and an Error object, both null unless set or present in
 * the JSON. Whether nulls are written out depends on the shared serializer options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class Response
    {
        [JsonPropertyName("Success")]
        public string success { get; set; }

        [JsonPropertyName("Error")]
        public Error error { get; set; }

        public static Response FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Response>(data, SerializerSettings.Settings);
        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
