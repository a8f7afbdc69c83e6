/*
 * Holds four X509Certificate2 objects, one per role (signing, encryption, signature validation,
 * decryption), set once at construction and exposed read-only.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.NetCore.X509.Abstractions
{
    public sealed class CryptographyCertificates
    {
        /// <summary>
        /// Arguments are checked in order, and the first null throws ArgumentNullException naming
        /// that parameter, so no instance exists with a missing certificate. Nothing compares the
        /// arguments, so one certificate may fill several roles.
        /// </summary>
        public CryptographyCertificates(X509Certificate2 signingCertificate, X509Certificate2 encryptionCertificate, X509Certificate2 signatureValidationCertificate, X509Certificate2 decryptionCertificate)
        {
            SigningCertificate = signingCertificate ?? throw new ArgumentNullException(nameof(signingCertificate));
            EncryptionCertificate = encryptionCertificate ?? throw new ArgumentNullException(nameof(encryptionCertificate));
            SignatureValidationCertificate = signatureValidationCertificate ??
                                             throw new ArgumentNullException(nameof(signatureValidationCertificate));
            DecryptionCertificate = decryptionCertificate ??
                                    throw new ArgumentNullException(nameof(decryptionCertificate));
        }


        /// <summary>
        /// Get-only properties cannot be reassigned after construction, but they hold the caller's
        /// own certificate references.
        /// </summary>
        public X509Certificate2 SigningCertificate { get; }
        public X509Certificate2 EncryptionCertificate { get; }
        public X509Certificate2 SignatureValidationCertificate { get; }
        public X509Certificate2 DecryptionCertificate { get; }
    }
}
