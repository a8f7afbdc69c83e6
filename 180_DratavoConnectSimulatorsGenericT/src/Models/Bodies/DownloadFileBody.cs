/*
 * Body for a file download: the URL is parsed into a Uri on deserialization, and the optional
 * timeout stays null when it is omitted.
 */
using Dratavo.Connect.Simulators.Common;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Bodies
{
    public class DownloadFileBody
    {
        [JsonPropertyName("Url")]
        public Uri url { get; set; }

        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        public static DownloadFileBody FromJson(string data) => JsonSerializer.Deserialize<DownloadFileBody>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
