/*
 * Maps one stored file (name, path, type, size and read-only flag) to and from JSON. FromJson and
 * ToJson both use the shared SerializerSettings.Settings options, so reading and writing follow
 * the same rules.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class File
    {
        public static File FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<File>(data, SerializerSettings.Settings);
        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);

        [JsonPropertyName("Name")]
        public string name { get; set; } = "file";

        [JsonPropertyName("Path")]
        public string path { get; set; } = "/home/DRATAVO/files/file";

        [JsonPropertyName("Type")]
        public string type { get; set; } = "jpeg";

        /// <summary>
        /// This is nullable, so a JSON null is stored as null. A missing key keeps the default of
        /// 400, because the deserializer builds the object, initializers included, before it fills
        /// in any keys.
        /// </summary>
        [JsonPropertyName("Size")]
        public double? size { get; set; } = 400;

        [JsonPropertyName("ReadOnly")]
        public bool? readOnly { get; set; } = true;
    }
}
