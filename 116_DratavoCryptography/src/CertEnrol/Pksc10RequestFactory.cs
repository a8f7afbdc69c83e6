/*
 * Builds a DER-encoded PKCS #10 certificate request from a subject name and an opened COM private
 * key object, such as the one PrivateKeyFactory returns. The request is first bound to the key,
 * then gets its subject, an optional alternative name extension, an optional challenge attribute
 * and a key usage extension. It is then encoded, and its base64 RawData is decoded into the
 * returned bytes.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Cryptography.ASN1;

namespace Dratavo.Cryptography.CertEnrol
{
    public static partial class Pksc10RequestFactory
    {
        public static byte[] Create(string subjectName, dynamic privateKey, bool useForEncryption = true, bool useForSigning = true, string alternativeSubjectName = null, string challenge = null)
        {
            // Whitespace-only names are rejected as well, still reported as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(subjectName))
            {
                throw new ArgumentNullException("subjectName");
            }
            if (privateKey == null)
            {
                throw new ArgumentNullException("privateKey");
            }
            dynamic request = ComObjectFactory.CreateComObject(ComGuids.X509CertificateRequestPkcs10Guid);
            // The request takes its public key from privateKey here, in the user context.
            request.InitializeFromPrivateKey(X509CertificateEnrollmentContext.ContextUser, privateKey, string.Empty);

            dynamic subject = ComObjectFactory.CreateComObject(ComGuids.X500DistinguishedNameGuid);
            subject.Encode(subjectName, X500NameFlags.XcnCertNameStrNone);
            request.Subject = subject;

            if (!string.IsNullOrWhiteSpace(alternativeSubjectName))
            {
                request.X509Extensions.Add(AlternativeSubjectNameFactory.Create(alternativeSubjectName));
            }

            if (!string.IsNullOrWhiteSpace(challenge))
            {
                // The challenge is DER-encoded as a PrintableString and passed base64-encoded as
                // an attribute value.
                dynamic challengeAttribute = CryptAttributeFactory.Create("1.2.840.113549.1.9.7", EncodingType.XcnCryptStringBase64, Convert.ToBase64String(DER.EncodePrintableString(challenge)));
                request.CryptAttributes.Add(challengeAttribute);
            }

            dynamic keyUsage = ComObjectFactory.CreateComObject(ComGuids.X509ExtensionKeyUsageGuid);
            // NonRepudiation is always present: with both flags false only it is set, and with
            // both true DataEncipherment, KeyEncipherment and DigitalSignature are added.
            var keyUsageFlags = X509KeyUsageFlags.NonRepudiation;
            if (useForEncryption)
            {
                keyUsageFlags |= X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment;
            }
            if (useForSigning)
            {
                keyUsageFlags |= X509KeyUsageFlags.DigitalSignature;
            }
            keyUsage.InitializeEncode(keyUsageFlags);
            request.X509Extensions.Add(keyUsage);

            // Keeps encoding from adding default extensions or attributes, so only the ones set
            // above appear.
            request.SuppressDefaults = true;
            request.Encode();
            return Convert.FromBase64String(request.RawData);
        }
    }
}
