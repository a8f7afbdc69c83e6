namespace Dratavo.CloudLink.Broker.Abstractions
{
    /// <summary>
    /// The "AuthorizationServiceConfiguration" section: the token server.
    /// </summary>
    public sealed class AuthorizationServiceConfiguration
    {
        /// <summary>
        /// The single API scope and resource that issued tokens are for.
        /// </summary>
        public string Audience { get; set; }

        public CertificateConfiguration TokenSigningCertificate { get; set; }

        public CertificateConfiguration TokenSignatureValidationCertificate { get; set; }

        public int ClientCacheSlidingExpirationSeconds { get; set; } = 300;

        public int AccessTokenLifetimeSeconds { get; set; } = 3600;
    }
}
