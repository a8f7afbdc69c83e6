namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Identity Service: Get Cloud Link Client Certificates Response
    /// Represents the response to a request for getting the CloudLink Client Certificates.
    /// </summary>
    public sealed class CloudLinkClientCertificatesResponse
    {
        /// <summary>
        /// Client encryption certificate
        /// </summary>
        public string ClientEncryptionCertificate { get; set; }

        /// <summary>
        /// Client signing certificate
        /// </summary>
        public string ClientSigningCertificate { get; set; }

        /// <summary>
        /// Encryption identifier
        /// </summary>
        public string EncryptionConfigurationIdentifier { get; set; }
    }
}
