namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates
{
    using System.Text.Json.Serialization;
    using Newtonsoft.Json;

    /// <summary>
    /// Configuration for a single custom certificate to deploy.
    /// </summary>
    public class CustomCertificateDeployConfig
    {
        /// <summary>
        /// Gets or sets the DPC component type name.
        /// </summary>
        [JsonProperty(PropertyName = "componentType")]
        [JsonPropertyName("componentType")]
        public string ComponentType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this certificate should be skipped.
        /// </summary>
        [JsonProperty(PropertyName = "shouldSkip")]
        [JsonPropertyName("shouldSkip")]
        public bool ShouldSkip { get; set; }

        /// <summary>
        /// Gets or sets the Base64-encoded certificate content (PFX).
        /// </summary>
        [JsonProperty(PropertyName = "contentBase64")]
        [JsonPropertyName("contentBase64")]
        public string ContentBase64 { get; set; }

        /// <summary>
        /// Gets or sets the password for the certificate.
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        [JsonPropertyName("password")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the Base64-encoded root certificate content (PFX).
        /// </summary>
        [JsonProperty(PropertyName = "rootContentBase64")]
        [JsonPropertyName("rootContentBase64")]
        public string RootContentBase64 { get; set; }

        /// <summary>
        /// Gets or sets the password for the root certificate.
        /// </summary>
        [JsonProperty(PropertyName = "rootPassword")]
        [JsonPropertyName("rootPassword")]
        public string RootPassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the certificate is from trust store.
        /// </summary>
        [JsonProperty(PropertyName = "isFromTrustStore")]
        [JsonPropertyName("isFromTrustStore")]
        public bool IsFromTrustStore { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the certificate in trust store.
        /// </summary>
        [JsonProperty(PropertyName = "thumbprint")]
        [JsonPropertyName("thumbprint")]
        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the root certificate in trust store.
        /// </summary>
        [JsonProperty(PropertyName = "rootThumbprint")]
        [JsonPropertyName("rootThumbprint")]
        public string RootThumbprint { get; set; }
    }
}
