using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;

namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Contains Generic SCEP view details.
    /// </summary>
    public class GenericSCEPTemplateView : CATemplateView
    {
        /// <summary>
        /// Gets or sets service url.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "serviceUrl")]
        [System.Text.Json.Serialization.JsonPropertyName("serviceUrl")]
        public string ServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether use static challenge or not.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "useStaticChallenge")]
        [System.Text.Json.Serialization.JsonPropertyName("useStaticChallenge")]
        public bool UseStaticChallenge { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether to use Secure CEP server.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "useScepClient")]
        [System.Text.Json.Serialization.JsonPropertyName("useScepClient")]
        public bool UseScepClient { get; set; } = true;

        /// <summary>
        /// Gets or sets static challenge key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "staticChallengeKey")]
        [System.Text.Json.Serialization.JsonPropertyName("staticChallengeKey")]
        public SecretView StaticChallengeKey { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "thumbprint")]
        [System.Text.Json.Serialization.JsonPropertyName("thumbprint")]
        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets or sets the number of retry attempts for SCEP requests.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "retryAttempts")]
        [System.Text.Json.Serialization.JsonPropertyName("retryAttempts")]
        public int RetryAttempts { get; set; } = 3;

        /// <summary>
        /// Gets or sets the delay in seconds between retry attempts.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "retryDelayInSeconds")]
        [System.Text.Json.Serialization.JsonPropertyName("retryDelayInSeconds")]
        public int RetryDelayInSeconds { get; set; } = 60;

        /// <summary>
        /// Gets or sets the trust store certificate.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "trustStoreCertificateInfo")]
        [System.Text.Json.Serialization.JsonPropertyName("trustStoreCertificateInfo")]
        public string TrustStoreCertificate { get; set; }

        /// <summary>
        /// Gets or sets the trust store certificate description.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "trustStoreCertificateDesc")]
        [System.Text.Json.Serialization.JsonPropertyName("trustStoreCertificateDesc")]
        public string TrustStoreCertificateDesc { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of trust store certificate.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "trustStoreCertificateThumbprint")]
        [System.Text.Json.Serialization.JsonPropertyName("trustStoreCertificateThumbprint")]
        public string TrustStoreCertificateThumbprint { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericSCEPTemplateView"/> class.
        /// </summary>
        public GenericSCEPTemplateView()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericSCEPTemplateView"/> class.
        /// </summary>
        /// <param name="certificateAuthorityTemplate">The certificate authority template.</param>
        /// <param name="authorityTemplate">The Generic SCEP template.</param>
        public GenericSCEPTemplateView(CertificateAuthorityTemplate certificateAuthorityTemplate, GenericSCEPTemplate authorityTemplate)
                        : base(certificateAuthorityTemplate)
        {
            // Every default set in the initializers (true, true, 3, 60) applies only to the
            // parameterless constructor and to deserialization when a field is missing. This
            // constructor always overwrites them with the stored values.
            ServiceUrl = authorityTemplate.ServiceUrl;
            UseScepClient = authorityTemplate.UseScepClient;
            UseStaticChallenge = authorityTemplate.UseStaticChallenge;
            // Always wrapped, so StaticChallengeKey is non-null here even when UseStaticChallenge
            // is false.
            StaticChallengeKey = new SecretView(authorityTemplate.StaticChallengeKey);
            Thumbprint = authorityTemplate.Thumbprint;
            // The stored values are copied without any range check; a zero or negative retry count
            // or delay passes through unchanged.
            RetryAttempts = authorityTemplate.RetryAttempts;
            RetryDelayInSeconds = authorityTemplate.RetryDelayInSeconds;
            TrustStoreCertificateDesc = authorityTemplate.TrustStoreCertificateDesc;
            TrustStoreCertificate = authorityTemplate.TrustStoreCertificate;
            TrustStoreCertificateThumbprint = authorityTemplate.TrustStoreCertificateThumbprint;
        }
    }
}
