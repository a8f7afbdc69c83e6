namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represents the different states of a certificate
    /// </summary>
    public enum CertificateRevocationStatus
    {
        /// <summary>
        /// The certificate revocation status is good.
        /// </summary>
        Good = 0,

        /// <summary>
        /// The certificate has been revoked.
        /// </summary>
        Revoked = 1,

        /// <summary>
        /// The certificate revocation status is unknown.
        /// </summary>
        Unknown = 2
    }
}
