/*
 * JSON body naming a file URL to download and an optional timeout, with FromJson and ToJson
 * helpers that use the shared serializer settings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Bodies
{
    public class DownloadFileBody
    {
        [JsonPropertyName("Url")]
        public Uri? url { get; set; }

        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        public static DownloadFileBody? FromJson(string data) => JsonSerializer.Deserialize<DownloadFileBody>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
