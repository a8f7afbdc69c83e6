/*
 * Holds a device's files and the list of allowed type names. Neither list has an initializer, so a
 * Folder made by new, or by FromJson without these keys, holds null lists, and Device.InitFolder
 * then adds nothing.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.GenericThermal.Models.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public class Folder
    {
        [JsonPropertyName("Files")]
        public List<File> files { get; set; }

        [JsonPropertyName("AllowedTypes")]
        public List<string> allowedTypes { get; set; }

        public static Folder FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Folder>(data, Common.SerializerSettings.Settings);

        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);
    }
}
