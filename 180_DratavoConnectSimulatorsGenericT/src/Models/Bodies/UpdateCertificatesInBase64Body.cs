/*
 * Body carrying an encoded certificate string, its password and an optional timeout. The string is
 * stored as given and nothing here decodes it. ToJson writes the password back out along with the
 * other fields.
 */
using Dratavo.Connect.Simulators.Common;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Bodies
{
    public class UpdateCertificatesInBase64Body
    {
        [JsonPropertyName("EncodedCert")]
        public string encodedCert { get; set; }

        [JsonPropertyName("Password")]
        public string password { get; set; }

        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        public static UpdateCertificatesInBase64Body FromJson(string data) => JsonSerializer.Deserialize<UpdateCertificatesInBase64Body>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
