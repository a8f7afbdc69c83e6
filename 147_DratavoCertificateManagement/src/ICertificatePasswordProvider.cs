/*
 * Defines how callers obtain the password used to encrypt certificates.
 */
namespace Dratavo.CertificateManagement
{
    public interface ICertificatePasswordProvider
    {
        string GetCertificateEncryptionPassword();
    }
}
