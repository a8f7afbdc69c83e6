using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    /// <summary>
    /// AD CS specific SCEP settings layered on the shared SCEP base. StaticChallengeKey is only
    /// relevant when UseStaticChallenge is true; otherwise a challenge is fetched from
    /// ChallengeUrl.
    /// </summary>
    public class AdcsScepTemplate : BaseSCEPTemplate
    {
        /// <summary>
        /// Gets or sets the URL used to retrieve challenge tokens for certificate requests
        /// </summary>
        [JsonPropertyName("challengeUrl")]
        public Uri ChallengeUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether use static challenge mode
        /// </summary>
        [JsonPropertyName("useStaticChallenge")]
        public bool UseStaticChallenge { get; set; }

        /// <summary>
        /// Gets or sets the static challenge key
        /// </summary>
        [JsonPropertyName("staticChallengeKey")]
        public string StaticChallengeKey { get; set; }

        /// <summary>
        /// Gets or sets the SHA-1 thumbprint of the server certificate used to verify the server's identity and sign the adcs response
        /// </summary>
        [JsonPropertyName("thumbprint")]
        public string Thumbprint { get; set; }
    }
}
