/*
 * Maps the four roles in CloudLinkAgentCertificates onto the CMS operations: outgoing data uses
 * SigningCertificate and EncryptionCertificate, and incoming data uses
 * SignatureValidationCertificate and DecryptionCertificate.
 */
using System;

namespace Dratavo.Connect.CloudLinkIntegration.Cryptography;

internal static class CryptographyCertificatesExtensions
{
    public static byte[] SignEncrypt(this CloudLinkAgentCertificates certificates, byte[] data)
    {
        // A null set fails here; a null certificate inside the set fails later in
        // CertificatesCryptographyOperations with its own ArgumentNullException.
        if (certificates == null)
        {
            throw new ArgumentNullException(nameof(certificates));
        }

        return CertificatesCryptographyOperations.SignEncrypt(data,
            certificates.SigningCertificate, certificates.EncryptionCertificate);
    }

    public static byte[] DecryptCheckSignature(this CloudLinkAgentCertificates certificates, byte[] data)
    {
        if (certificates == null)
        {
            throw new ArgumentNullException(nameof(certificates));
        }

        return CertificatesCryptographyOperations.DecryptCheckSignature(data,
            certificates.SignatureValidationCertificate, certificates.DecryptionCertificate);
    }
}
