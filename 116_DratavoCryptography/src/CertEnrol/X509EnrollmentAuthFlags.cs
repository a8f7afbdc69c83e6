/*
 * Authentication methods for enrollment, given as distinct bits from 0x01 to 0x08, with 0x00
 * meaning none.
 */
namespace Dratavo.Cryptography.CertEnrol
{
    public enum X509EnrollmentAuthFlags
    {
        X509AuthNone = 0x00,
        X509AuthAnonymous = 0x01,
        X509AuthKerberos = 0x02,
        X509AuthUsername = 0x04,
        X509AuthCertificate = 0x08
    }
}
