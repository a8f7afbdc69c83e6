/*
 * One entry in a Folder with sample defaults, all of which Device.InitFolder replaces. Type is a
 * free string; Folder.allowedTypes lists expected names, but nothing in this class checks a file
 * against that list.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.GenericThermal.Models.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public class File
    {
        [JsonPropertyName("Name")]
        public string name { get; set; } = "file";

        [JsonPropertyName("Path")]
        public string path { get; set; } = "/home/DRATAVO/files/file";

        [JsonPropertyName("Type")]
        public string type { get; set; } = "jpeg";

        [JsonPropertyName("Size")]
        public double? size { get; set; } = 400;

        [JsonPropertyName("ReadOnly")]

        public bool? readOnly { get; set; } = true;

        public static File FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<File>(data, Common.SerializerSettings.Settings);

        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);
    }
}
