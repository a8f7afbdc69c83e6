using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

// ReSharper disable once CheckNamespace
namespace Dratavo.Cryptography
{
    /// <summary>
    /// Utility methods for certificates.
    /// </summary>
    public static class CertificateUtility
    {
        /// <summary>
        /// Signs the web client request.
        /// </summary>
        /// <param name="stream">A memory stream of the data to be signed.</param>
        /// <param name="signingCertificate">The signing certificate.</param>
        /// <returns>The signed data.</returns>
        public static byte[] SignWithCertificate(MemoryStream stream, X509Certificate2? signingCertificate)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Without a certificate the raw bytes come back unsigned, so callers cannot tell from
            // the result whether it was signed.
            if (signingCertificate == null)
            {
                return stream.ToArray();
            }

            // detached is false, so the content is embedded in the encoded CMS message.
            var signedCms = new SignedCms(new ContentInfo(stream.ToArray()), false);

            // The certificate must hold an accessible private key, otherwise ComputeSignature
            // throws.
            var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, signingCertificate);
            signedCms.ComputeSignature(signer);
            return signedCms.Encode();
        }
    }
}
