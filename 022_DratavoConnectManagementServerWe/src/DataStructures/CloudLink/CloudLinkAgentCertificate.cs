using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CloudLink
{
    /// <summary>
    /// Represents certificates associated with a CloudLink Agent.
    /// </summary>
    public class CloudLinkAgentCertificate : IDatabaseEntity
    {
        /// <summary>
        /// Gets or sets the unique identifier of the certificate.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the associated CloudLink Agent.
        /// </summary>
        public int CloudLinkAgentId { get; set; }

        /// <summary>
        /// Gets or sets the encryption identifier.
        /// </summary>
        public string EncryptionId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this certificate set is active.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the earliest expiration date (UTC) among all certificates.
        /// </summary>
        public DateTimeOffset EarliestExpiryUtc { get; set; }

        /// <summary>
        /// Gets or sets the agent signing certificate.
        /// </summary>
        public string AgentSigningCert { get; set; }

        /// <summary>
        /// Gets or sets the agent encryption certificate.
        /// </summary>
        public string AgentEncryptionCert { get; set; }

        /// <summary>
        /// Gets or sets the client signing certificate.
        /// </summary>
        public string ClientSigningCert { get; set; }

        /// <summary>
        /// Gets or sets the client encryption certificate.
        /// </summary>
        public string ClientEncryptionCert { get; set; }

        /// <summary>
        /// Gets or sets the associated CloudLink Agent entity.
        /// </summary>
        [JsonIgnore]
        public virtual CloudLinkAgent CloudLinkAgent { get; set; }
    }
}
