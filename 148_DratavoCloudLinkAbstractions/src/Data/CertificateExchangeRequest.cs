namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represent the request for the certificate exchange.
    /// </summary>
    public sealed class CertificateExchangeRequest
    {
        /// <summary>
        /// Gets or sets the agent name.
        /// </summary>
        /// <value>The agent name.</value>
        public string AgentName { get; set; }

        /// <summary>
        /// Gets or sets the client encryption certificate public.
        /// </summary>
        /// <value>The client encryption certificate public base64 encoded.</value>
        public string ClientEncryptionCertificatePublicBase64 { get; set; }

        /// <summary>
        /// Gets or sets the client signing certificate public.
        /// </summary>
        /// <value>The client signing certificate public base64 encoded.</value>
        public string ClientSigningCertificatePublicBase64 { get; set; }

        /// <summary>
        /// Gets or sets the encryption configuration identifier.
        /// </summary>
        /// <value>The encryption configuration identifier.</value>
        public string EncryptionConfigurationIdentifier { get; set; }
    }
}
