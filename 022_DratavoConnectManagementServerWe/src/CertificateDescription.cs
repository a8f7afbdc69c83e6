/*
 * Holds a certificate's type, password, label, protocol and component as JSON, with names matched
 * for both Newtonsoft.Json and System.Text.Json.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class CertificateDescription
    {
        /// <summary>
        /// All three enum fields are nullable, so any of them may be absent from the JSON and reads
        /// as null instead of the enum's zero value.
        /// </summary>
        [JsonProperty("certificateType")]
        [JsonPropertyName("certificateType")]
        public CertificateType? CertificateType { get; set; }

        [JsonProperty("password")]
        [JsonPropertyName("password")]
        public string Password { get; set; }

        [JsonProperty("label")]
        [JsonPropertyName("label")]
        public string Label { get; set; }

        [JsonProperty("protocol")]
        [JsonPropertyName("protocol")]
        public Protocol? Protocol { get; set; }

        [JsonProperty("component")]
        [JsonPropertyName("component")]
        public ComponentType? Component { get; set; }
    }
}
