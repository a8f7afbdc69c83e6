using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public class GenericSCEPTemplate : BaseSCEPTemplate
    {
        /// <summary>
        /// Gets or sets the static challenge key
        /// </summary>
        [JsonPropertyName("staticChallengeKey")]
        public string StaticChallengeKey { get; set; }

        /// <summary>
        /// Gets or sets the SHA-1 thumbprint of the server certificate used to verify the server's identity and sign the SCEP response
        /// </summary>
        [JsonPropertyName("thumbprint")]
        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets or sets the trusted root certificate used to verify the authenticity of the SCEP server
        /// </summary>
        [JsonPropertyName("trustStoreCertificateInfo")]
        public string TrustStoreCertificate { get; set; }

        /// <summary>
        /// Gets or sets the description for the trust store certificate
        /// </summary>
        [JsonPropertyName("trustStoreCertificateDesc")]
        public string TrustStoreCertificateDesc { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the trust store certificate
        /// </summary>
        [JsonPropertyName("trustStoreCertificateThumbprint")]
        public string TrustStoreCertificateThumbprint { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether to use static challenge.
        /// </summary>
        [JsonPropertyName("useStaticChallenge")]
        public bool UseStaticChallenge { get; set; } = true;
    }
}
