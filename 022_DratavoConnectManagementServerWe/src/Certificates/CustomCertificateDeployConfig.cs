using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Provides the CustomCertificateDeployConfig class
    /// </summary>
    public class CustomCertificateDeployConfig
    {
        /// <summary>
        /// Gets or sets the ComponentType value
        /// </summary>
        [JsonProperty("componentType")]
        [JsonPropertyName("componentType")]
        public string ComponentType { get; set; }


        /// <summary>
        /// Gets or sets the ShouldSkip value
        /// </summary>
        [JsonProperty("shouldSkip")]
        [JsonPropertyName("shouldSkip")]
        public bool ShouldSkip { get; set; }


        /// <summary>
        /// Gets or sets the ContentBase64 value
        /// </summary>
        [JsonProperty("contentBase64")]
        [JsonPropertyName("contentBase64")]
        public string ContentBase64 { get; set; }


        /// <summary>
        /// Gets or sets the Password value
        /// </summary>
        [JsonProperty("password")]
        [JsonPropertyName("password")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the RootContentBase64 value
        /// </summary>
        [JsonProperty("rootContentBase64")]
        [JsonPropertyName("rootContentBase64")]
        public string RootContentBase64 { get; set; }


        /// <summary>
        /// Gets or sets the RootPassword value
        /// </summary>
        [JsonProperty("rootPassword")]
        [JsonPropertyName("rootPassword")]
        public string RootPassword { get; set; }

        /// <summary>
        /// Gets or sets whether certificate is part of trust store.
        /// </summary>
        [JsonProperty("isFromTrustStore")]
        [JsonPropertyName("isFromTrustStore")]
        public bool IsFromTrustStore { get; set; }

        /// <summary>
        /// Gets or sets the Thumbprint value of the certificate being deployed.
        /// </summary>
        [JsonProperty("thumbprint")]
        [JsonPropertyName("thumbprint")]
        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets or sets the root Thumbprint value of the certificate being deployed.
        /// </summary>
        [JsonProperty("rootThumbprint")]
        [JsonPropertyName("rootThumbprint")]
        public string RootThumbprint { get; set; }
    }
}
