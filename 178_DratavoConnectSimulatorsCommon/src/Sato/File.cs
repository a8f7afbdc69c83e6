/*
 * One directory entry with a path, a type and an integer size; DirectoryDetails matches entries by
 * Path when removing.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato
{
    public class File
    {
        [JsonPropertyName("path")]
        public string Path { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("size")]
        public int Size { get; set; }
    }
}
