namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represent the response of the certificate exchange.
    /// </summary>
    public sealed class CertificateExchangeResponse
    {
        /// <summary>
        /// Gets or sets the agent encryption certificate public.
        /// </summary>
        /// <value>The agent encryption certificate public base64 encoded.</value>
        public string AgentEncryptionCertificatePublicBase64 { get; set; }

        /// <summary>
        /// Gets or sets the agent signing certificate public.
        /// </summary>
        /// <value>The agent signing certificate public base64 encoded.</value>
        public string AgentSigningCertificatePublicBase64 { get; set; }
    }
}
