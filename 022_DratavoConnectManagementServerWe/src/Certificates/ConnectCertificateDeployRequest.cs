using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Provides the ConnectCertificateDeployRequest class
    /// </summary>
    public class ConnectCertificateDeployRequest
    {
        /// <summary>
        /// Gets or sets the RootCertificateThumbprint value
        /// </summary>
        [JsonProperty("rootCertificateThumbprint")]
        [JsonPropertyName("rootCertificateThumbprint")]
        public string RootCertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets list of the CustomCertificates value
        /// </summary>
        [JsonProperty("customCertificates")]
        [JsonPropertyName("customCertificates")]
        public CustomCertificateDeployConfig[] CustomCertificates { get; set; }
    }
}
