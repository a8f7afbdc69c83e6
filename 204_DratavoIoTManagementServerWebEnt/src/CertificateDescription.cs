/*
 * Receives certificate settings parsed from JSON: type, password, label, protocol and component,
 * under the same keys for both serializers.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    /// <summary>
    /// Intermediate class while converting Json string to object
    /// </summary>
    public class CertificateDescription
    {
        /// <summary>
        /// The enum fields are nullable, so an omitted key stays null instead of becoming the
        /// enum's default member.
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
