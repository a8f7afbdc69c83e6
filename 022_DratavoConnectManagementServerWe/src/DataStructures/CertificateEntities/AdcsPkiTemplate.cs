using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    /// <summary>
    /// AD CS enrollment settings used when requests go to the CA directly rather than through SCEP.
    /// PolicyUrl is the only nullable member here; the enrollment certificate fields hold the
    /// client certificate, its password and its display data.
    /// </summary>
    public class AdcsPkiTemplate
    {
        /// <summary>
        /// Gets or sets the protocol used for communication
        /// </summary>
        [JsonPropertyName("protocol")]
        public AdcsProtocol Protocol { get; set; }

        /// <summary>
        /// Gets or sets the endpoint URL for certificate enrollment
        /// </summary>
        [JsonPropertyName("enrollmentUrl")]
        public Uri EnrollmentUrl { get; set; }

        /// <summary>
        /// Get or sets the address to retrieve policy information
        /// </summary>
        [JsonPropertyName("policyUrl")]
        public Uri? PolicyUrl { get; set; }

        /// <summary>
        /// Gets or sets the method used to authenticate enrollment requests
        /// </summary>
        [JsonPropertyName("authenticationType")]
        public AdcsAuthenticationType AdcsAuthenticationType { get; set; }
        
        /// <summary>
        /// Gets or sets the host name of the certification authority server
        /// </summary>
        [JsonPropertyName("serverHostName")]
        public string ServerHostName { get; set; }

        /// <summary>
        /// Gets or sets the client certificate used for mutual TLS authentication
        /// </summary>
        [JsonPropertyName("enrollmentCertificateInfo")]
        public string EnrollmentCertificateInfo { get; set; }

        /// <summary>
        /// Gets or sets the password for the client certificate
        /// </summary>
        [JsonPropertyName("enrollmentCertificatePassword")]
        public string EnrollmentCertificatePassword { get; set; }

        /// <summary>
        /// Gets or sets the description for the client certificate
        /// </summary>
        [JsonPropertyName("enrollmentCertificateDesc")]
        public string EnrollmentCertificateDesc { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the client certificate
        /// </summary>
        [JsonPropertyName("enrollmentCertificateThumbprint")]
        public string EnrollmentCertificateThumbprint { get; set; }
    }
}
