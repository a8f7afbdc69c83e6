using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    /// <summary>
    /// Settings stored as JSON for an AD CS authority. Both the SCEP and PKI sub-templates can be
    /// present; UseScep selects which path requests take, so the unused one may be null. JSON names
    /// such as trustStoreCertificateInfo differ from the property names and must stay stable for
    /// stored data.
    /// </summary>
    public class AdcsTemplate
    {
        /// <summary>
        /// Gets or sets the username for certificate authority
        /// </summary>
        [JsonPropertyName("username")]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password for certificate authority
        /// </summary>
        [JsonPropertyName("password")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the ADCS SCEP template 
        /// </summary>
        [JsonPropertyName("adcsScepTemplate")]
        public AdcsScepTemplate AdcsScepTemplate { get; set; }

        /// <summary>
        /// Gets or sets the ADCS PKI template
        /// </summary>
        [JsonPropertyName("adcsPkiTemplate")]
        public AdcsPkiTemplate AdcsPkiTemplate { get; set; }

        /// <summary>
        /// Gets or sets the trusted root certificate used to verify the authenticity of the adsc server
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
        /// Gets or sets a value indicating whether to use SCEP proxy when certificate requests are submitted to the server
        /// </summary>
        [JsonPropertyName("useScep")]
        public bool UseScep { get; set; }
    }
}
