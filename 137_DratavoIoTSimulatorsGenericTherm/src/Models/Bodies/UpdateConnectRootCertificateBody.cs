/*
 * Body for replacing a root certificate that is fetched from a URL, with an optional password and
 * timeout, serialized through the shared settings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Bodies
{
    public class UpdateConnectRootCertificateBody
    {
        [JsonPropertyName("Url")]
        public Uri? url { get; set; }

        [JsonPropertyName("Password")]
        public string? password { get; set; }

        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        public static UpdateConnectRootCertificateBody? FromJson(string data) => JsonSerializer.Deserialize<UpdateConnectRootCertificateBody>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
