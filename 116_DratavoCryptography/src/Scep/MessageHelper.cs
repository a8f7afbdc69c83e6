using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Cryptography.Scep
{
    /// <summary>
    /// Builds and opens the CMS layers of SCEP messages: a request is enveloped to the CA and then signed with the
    /// sender's certificate; a reply is signed by the CA around content enveloped to the sender.
    /// </summary>
    public static class MessageHelper
    {
        /// <summary>
        /// Envelopes the content for the recipient certificate (the pkcsPKIEnvelope).
        /// </summary>
        public static byte[] Encrypt(byte[] content, X509Certificate2 recipient)
        {
            if (recipient == null)
            {
                throw new ArgumentNullException(nameof(recipient));
            }

            var envelopedCms = new EnvelopedCms(new ContentInfo(content));
            envelopedCms.Encrypt(new CmsRecipient(SubjectIdentifierType.IssuerAndSerialNumber, recipient));
            return envelopedCms.Encode();
        }

        /// <summary>
        /// Signs the content with the signer certificate's private key, carrying the SCEP attributes as signed
        /// attributes. The signer certificate itself is included, even when self-signed, so the server can
        /// envelope its reply to it.
        /// </summary>
        public static byte[] Sign(byte[] content, X509Certificate2 signer, AsnEncodedDataCollection signedAttributes)
        {
            var signedCms = new SignedCms(new ContentInfo(content));
            var cmsSigner = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, signer)
            {
                IncludeOption = X509IncludeOption.EndCertOnly
            };
            foreach (var attribute in signedAttributes)
            {
                cmsSigner.SignedAttributes.Add(attribute);
            }

            signedCms.ComputeSignature(cmsSigner);
            return signedCms.Encode();
        }

        /// <summary>
        /// Decodes the signed reply; its signer and status attributes are judged by the caller.
        /// </summary>
        public static SignedCms Unwrap(byte[] message)
        {
            var signedCms = new SignedCms();
            signedCms.Decode(message);
            return signedCms;
        }

        /// <summary>
        /// Decrypts the enveloped reply content with the recipient's private key and returns the issued certificate
        /// from the certificates-only PKCS#7 inside: the one that issued none of the others, or null when it holds none.
        /// </summary>
        public static X509Certificate2 DecodeAndDecrypt(byte[] content, X509Certificate2 recipient)
        {
            var envelopedCms = new EnvelopedCms();
            envelopedCms.Decode(content);
            envelopedCms.Decrypt(new X509Certificate2Collection(recipient));

            var certificatesOnly = new SignedCms();
            certificatesOnly.Decode(envelopedCms.ContentInfo.Content);
            var certificates = certificatesOnly.Certificates.Cast<X509Certificate2>().ToList();
            return certificates.FirstOrDefault(certificate => !certificates.Any(other =>
                other != certificate && other.IssuerName.RawData.SequenceEqual(certificate.SubjectName.RawData)));
        }
    }
}
