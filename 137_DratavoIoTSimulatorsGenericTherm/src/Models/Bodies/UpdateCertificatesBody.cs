/*
 * Body pointing to a CA certificate, a client certificate and a client key by URL, with the key
 * password and an optional timeout. All of these, including the password, are written by ToJson.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Bodies
{
    public class UpdateCertificatesBody
    {
        [JsonPropertyName("CaUrl")]
        public Uri? caUrl { get; set; }

        [JsonPropertyName("ClientUrl")]
        public Uri? clientUrl { get; set; }

        [JsonPropertyName("ClientKeyUrl")]
        public Uri? clientKeyUrl { get; set; }

        [JsonPropertyName("ClientKeyPassword")]
        public string? clientKeyPassword { get; set; }

        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        public static UpdateCertificatesBody? FromJson(string data) => JsonSerializer.Deserialize<UpdateCertificatesBody>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
