/*
 * View model for a Generic SCEP authority template, extending CATemplateView with endpoint,
 * challenge, retry and trust-store fields. The two-argument constructor lets the base constructor
 * copy the common template, then copies the SCEP fields and wraps the static challenge key in
 * SecretView. CATemplateViewJsonConverter deserializes into this type when authorityType is
 * Generic_SCEP.
 */
using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Defines the view model for Generic SCEP external authority template.
    /// </summary>
    public class GenericSCEPTemplateView : CATemplateView
    {
        /// <summary>
        /// Defaults to true, so a JSON body that omits this key deserializes as true. The
        /// two-argument constructor overwrites it from the stored template.
        /// </summary>
        [JsonProperty("useStaticChallenge")]
        [JsonPropertyName("useStaticChallenge")]
        public bool UseStaticChallenge { get; set; } = true;

        /// <summary>
        /// Defaults to true when the key is absent, just like UseStaticChallenge.
        /// </summary>
        [JsonProperty("useScepClient")]
        [JsonPropertyName("useScepClient")]
        public bool UseScepClient { get; set; } = true;

        /// <summary>
        /// Keeps the two true defaults and leaves everything else at its default. Deserialization
        /// through the converter uses this constructor.
        /// </summary>
        public GenericSCEPTemplateView()
        {
        }

        public GenericSCEPTemplateView(CertificateAuthorityTemplate certificateAuthorityTemplate, GenericSCEPTemplate authorityTemplate)
            : base(certificateAuthorityTemplate)
        {
            ServiceUrl = authorityTemplate.ServiceUrl;
            UseScepClient = authorityTemplate.UseScepClient;
            UseStaticChallenge = authorityTemplate.UseStaticChallenge;
            // The key is wrapped in a SecretView even when UseStaticChallenge is false.
            StaticChallengeKey = new SecretView(authorityTemplate.StaticChallengeKey);
            Thumbprint = authorityTemplate.Thumbprint;
            RetryAttempts = authorityTemplate.RetryAttempts;
            RetryDelayInSeconds = authorityTemplate.RetryDelayInSeconds;
            TrustStoreCertificateDesc = authorityTemplate.TrustStoreCertificateDesc;
            TrustStoreCertificate = authorityTemplate.TrustStoreCertificate;
            TrustStoreCertificateThumbprint = authorityTemplate.TrustStoreCertificateThumbprint;
        }

        /// <summary>
        /// Kept as a plain string here, not parsed into a Uri.
        /// </summary>
        [JsonProperty("serviceUrl")]
        [JsonPropertyName("serviceUrl")]
        public string ServiceUrl { get; set; }

        [JsonProperty("staticChallengeKey")]
        [JsonPropertyName("staticChallengeKey")]
        public SecretView StaticChallengeKey { get; set; }

        [JsonProperty("thumbprint")]
        [JsonPropertyName("thumbprint")]
        public string Thumbprint { get; set; }

        [JsonProperty("retryAttempts")]
        [JsonPropertyName("retryAttempts")]
        public int RetryAttempts { get; set; }

        [JsonProperty("retryDelayInSeconds")]
        [JsonPropertyName("retryDelayInSeconds")]
        public int RetryDelayInSeconds { get; set; }

        /// <summary>
        /// The JSON key "trustStoreCertificateInfo" differs from the property name.
        /// </summary>
        [JsonProperty("trustStoreCertificateInfo")]
        [JsonPropertyName("trustStoreCertificateInfo")]
        public string TrustStoreCertificate { get; set; }

        [JsonProperty("trustStoreCertificateDesc")]
        [JsonPropertyName("trustStoreCertificateDesc")]
        public string TrustStoreCertificateDesc { get; set; }

        [JsonProperty("trustStoreCertificateThumbprint")]
        [JsonPropertyName("trustStoreCertificateThumbprint")]
        public string TrustStoreCertificateThumbprint { get; set; }
    }
}
