namespace Dratavo.CloudLink.Broker.Abstractions
{
    /// <summary>
    /// The "AuthorizationConfiguration" section: how incoming bearer tokens are validated.
    /// </summary>
    public sealed class AuthorizationConfiguration
    {
        /// <summary>
        /// This broker's address, as the discovery service records it.
        /// </summary>
        public string Authority { get; set; }

        public string Audience { get; set; }

        public CertificateConfiguration TokenSignatureValidationCertificate { get; set; }
    }
}
