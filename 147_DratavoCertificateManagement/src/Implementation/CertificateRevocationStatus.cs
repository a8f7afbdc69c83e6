/*
 * Lists the possible results of a certificate revocation check.
 */
namespace Dratavo.CertificateManagement.Implementation
{
    public enum CertificateRevocationStatus
    {
        Good,
        Revoked,
        Unknown
    }
}
