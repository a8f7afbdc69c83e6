/*
 * Returns the certificate encryption password as a fixed string literal, identical on every call.
 */
using Dratavo.CertificateManagement;

namespace Dratavo.CloudLink.GrpcServer.Configuration
{
    internal class CertificatePasswordProvider: ICertificatePasswordProvider
    {
        public string GetCertificateEncryptionPassword()
        {
            return "<certificate-encryption-password>";
        }
    }
}
