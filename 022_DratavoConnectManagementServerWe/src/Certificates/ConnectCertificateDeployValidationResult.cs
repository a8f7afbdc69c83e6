using Newtonsoft.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.HealthCheck;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Provides the ConnectCertificateDeployValidationResult class
    /// </summary>
    public class ConnectCertificateDeployValidationResult
    {
        /// <summary>
        /// Gets or sets CertificateItemValidationResult for the SystemRootCertificate value.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("systemRootCertificate")]
        [JsonProperty("systemRootCertificate")]
        public CertificateItemValidationResult SystemRootCertificate { get; set; }

        /// <summary>
        /// Gets or sets CertificateItemValidationResult for the ManagementServerHttpCertificate value.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("managementServerHttpCertificate")]
        [JsonProperty("managementServerHttpCertificate")]
        public CertificateItemValidationResult ManagementServerHttpCertificate { get; set; }

        /// <summary>
        /// Gets or sets CertificateItemValidationResult for the FileServiceHttpCertificate value.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("fileServiceHttpCertificate")]
        [JsonProperty("fileServiceHttpCertificate")]
        public CertificateItemValidationResult FileServiceHttpCertificate { get; set; }


        /// <summary>
        /// Gets or sets CertificateItemValidationResult for the FileServiceRootCertificate value.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("fileServiceRootCertificate")]
        [JsonProperty("fileServiceRootCertificate")]
        public CertificateItemValidationResult FileServiceRootCertificate { get; set; }
    }
}
