namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates
{
    using System.Text.Json.Serialization;
    using Newtonsoft.Json;

    /// <summary>
    /// Request to deploy Connect certificates to a device.
    /// </summary>
    public class ConnectCertificateDeployRequest
    {
        /// <summary>
        /// Gets or sets the root certificate thumbprint.
        /// </summary>
        [JsonProperty(PropertyName = "rootCertificateThumbprint")]
        [JsonPropertyName("rootCertificateThumbprint")]
        public string RootCertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets the custom certificates to deploy.
        /// Each certificate can be from TrustStore (by thumbprint) or provided as PFX content.
        /// </summary>
        [JsonProperty(PropertyName = "customCertificates")]
        [JsonPropertyName("customCertificates")]
        public CustomCertificateDeployConfig[] CustomCertificates { get; set; }
    }
}
