/*
 * Wraps payloads in CMS (PKCS #7) messages: outgoing data is signed with SignedCms and then
 * encrypted with EnvelopedCms, and incoming data is decrypted and then verified, the exact reverse
 * order. Each primitive rejects null data or a null certificate with ArgumentNullException.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.CloudLinkIntegration.Cryptography;

internal static class CertificatesCryptographyOperations
{
    /// <summary>
    /// The signed message, with its content inside, is the plaintext that gets encrypted, so the
    /// receiver must decrypt before it can verify.
    /// </summary>
    public static byte[] SignEncrypt(byte[] data, X509Certificate2 signingCertificate, X509Certificate2 encryptionCertificate)
        => Encrypt(Sign(data, signingCertificate), encryptionCertificate);

    public static byte[] DecryptCheckSignature(byte[] data, X509Certificate2 signingCertificate, X509Certificate2 encryptionCertificate)
        => CheckSignatureGetUnsigned(Decrypt(data, encryptionCertificate), signingCertificate);

    public static byte[] Sign(byte[] data, X509Certificate2 certificate)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (certificate == null)
        {
            throw new ArgumentNullException(nameof(certificate));
        }

        // The signature is attached rather than detached, so the encoded output carries the
        // original bytes that CheckSignatureGetUnsigned later returns; CmsSigner needs the
        // certificate's private key.
        var signedCms = new SignedCms(new ContentInfo(data));
        signedCms.ComputeSignature(new CmsSigner(certificate));

        return signedCms.Encode();
    }

    public static byte[] CheckSignatureGetUnsigned(byte[] data, X509Certificate2 certificate)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (certificate == null)
        {
            throw new ArgumentNullException(nameof(certificate));
        }

        var signedCms = new SignedCms();
        signedCms.Decode(data);
        // Passing true checks only the signature against the given certificate, without building
        // or validating its chain; the certificate also serves as the extra store for finding the
        // signer.
        signedCms.CheckSignature([certificate], true);

        // The first signer's certificate must have the expected thumbprint, so a message signed by
        // any other certificate is rejected.
        if (signedCms.SignerInfos[0].Certificate.Thumbprint != certificate.Thumbprint)
        {
            throw new CryptographicException("Unexpected signer certificate");
        }

        return signedCms.ContentInfo.Content;
    }

    public static byte[] Encrypt(byte[] data, X509Certificate2 certificate)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (certificate == null)
        {
            throw new ArgumentNullException(nameof(certificate));
        }

        var envelopedCms = new EnvelopedCms(new ContentInfo(data));
        envelopedCms.Encrypt(new CmsRecipient(certificate));

        return envelopedCms.Encode();
    }

    public static byte[] Decrypt(byte[] data, X509Certificate2 certificate)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (certificate == null)
        {
            throw new ArgumentNullException(nameof(certificate));
        }

        var envelopedCms = new EnvelopedCms();
        envelopedCms.Decode(data);
        // The certificate is the only extra store, so it must hold the private key for a recipient
        // of the envelope, otherwise Decrypt throws CryptographicException.
        envelopedCms.Decrypt(new X509Certificate2Collection(certificate));

        return envelopedCms.ContentInfo.Content;
    }
}
