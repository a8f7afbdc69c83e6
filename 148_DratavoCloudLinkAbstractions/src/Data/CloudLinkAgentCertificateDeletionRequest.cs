namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represent the request for the CloudLink Agent certificate deletion.
    /// </summary>
    public sealed class CloudLinkAgentCertificateDeletionRequest
    {
        /// <summary>
        /// Gets or sets the agent name.
        /// </summary>
        /// <value>The agent name.</value>
        public string AgentName { get; set; }

        /// <summary>
        /// Gets or sets the encryption configuration identifier.
        /// </summary>
        /// <value>The encryption configuration identifier.</value>
        public string EncryptionConfigurationIdentifier { get; set; }
    }
}
