namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represents a CloudLink Configuration API request
    /// </summary>
    public sealed class CloudLinkConfigurationRequest
    {
        /// <summary>
        /// Agent identifier.
        /// </summary>
        public string AgentIdentifier { get; set; }

        /// <summary>
        /// Agent client identifier.
        /// </summary>
        public string AgentClientId { get; set; }

        /// <summary>
        /// Client signing certificate.
        /// </summary>
        public string AgentSigningCertificate { get; set; }

        /// <summary>
        /// Client encryption certificate.
        /// </summary>
        public string AgentEncryptionCertificate { get; set; }

        /// <summary>
        /// Configuration Action
        /// </summary>
        public ConfigurationAction ConfigurationAction { get; set; }
    }
}
