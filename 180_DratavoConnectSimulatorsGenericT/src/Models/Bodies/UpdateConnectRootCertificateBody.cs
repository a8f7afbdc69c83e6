/*
 * Body for a root certificate update from a URL, with a password and an optional timeout that
 * stays null when omitted. FromJson and ToJson go through the shared serializer settings.
 */
using Dratavo.Connect.Simulators.Common;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Bodies
{
    public class UpdateConnectRootCertificateBody
    {
        [JsonPropertyName("Url")]
        public Uri url { get; set; }

        [JsonPropertyName("Password")]
        public string password { get; set; }

        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        public static UpdateConnectRootCertificateBody FromJson(string data) => JsonSerializer.Deserialize<UpdateConnectRootCertificateBody>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
