/*
 * A folder listing holding its files, the allowed types and an optional timeout, converted to and
 * from JSON with the shared serializer options.
 */
using System.Text.Json.Serialization;
using System.Collections.Generic;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class Folder
    {
        /// <summary>
        /// files and allowedTypes have no initializer, so they stay null when the JSON leaves them
        /// out. Check them before iterating.
        /// </summary>
        [JsonPropertyName("Files")]
        public List<File> files { get; set; }

        [JsonPropertyName("AllowedTypes")]
        public List<string> allowedTypes { get; set; }

        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        public static Folder FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Folder>(data, SerializerSettings.Settings);
        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
