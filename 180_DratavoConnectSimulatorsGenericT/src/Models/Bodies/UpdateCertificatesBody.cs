/*
 * Body with three URLs, a key password and an optional timeout, each read from its JSON name. A
 * string that is not a valid URI makes deserialization fail.
 */
using Dratavo.Connect.Simulators.Common;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Bodies
{
    public class UpdateCertificatesBody
    {
        [JsonPropertyName("CaUrl")]
        public Uri caUrl { get; set; }

        [JsonPropertyName("ClientUrl")]
        public Uri clientUrl { get; set; }

        [JsonPropertyName("ClientKeyUrl")]
        public Uri clientKeyUrl { get; set; }

        [JsonPropertyName("ClientKeyPassword")]
        public string clientKeyPassword { get; set; }

        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        public static UpdateCertificatesBody FromJson(string data) => JsonSerializer.Deserialize<UpdateCertificatesBody>(data, SerializerSettings.Settings);

        /// <summary>
        /// Writes every mapped property, clientKeyPassword included.
        /// </summary>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
