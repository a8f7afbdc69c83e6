using System;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Cryptography.CertEnrol
{
    /// <summary>
    /// PKCS10 Certificate Request Factory is a wrapper around the.NET Framework CX509CertificateRequestPkcs10 Crypto interface.
    /// </summary>
    public static partial class Pksc10RequestFactory
    {
        /// <summary>
        /// Creates a PKCS10 Certificate Signing Request using the underlying .NET CX509CertificateRequestPkcs10 Crypto interface.
        /// <para>Note: Not thread-safe</para>
        /// </summary>
        /// <remarks>
        /// The <see cref="X509KeyUsageFlags.DataEncipherment"/> field indicates that the public key is to be used for direct
        /// enciphering of raw user data without the use of an intermediate symmetric cipher.
        /// This value is used when choosing an RSA-type certificate or a Diffie Hellman-type certificate.
        /// </remarks>
        /// <param name="subjectName">The subject name.</param>
        /// <param name="privateKey">The private key.</param>
        /// <param name="keyUsageFlags"><see cref="X509KeyUsageFlags"/></param>
        /// <param name="alternativeSubjectName">
        /// The alternative subject name if any; Comma or SemiColon Separated, with no space in between; If the
        /// URL begins with mailto:// the value is an email address, if it begins with dnsname:// it's an DNS addresss and if
        /// neither then is a UPN address. Example of use: mailto://domain@host.com, dnsname://sub.domain.com,
        /// UPNAddress@domain.com.
        /// </param>
        /// <param name="challenge"> (optional)
        /// The challenge password that is added to the request as a PrintableString attribute.
        /// </param>
        /// <returns>The PKCS10 Certificate Signing Request encoded buffer</returns>
        /// <exception cref="ArgumentNullException"><see cref="subjectName"/> is null, empty or whitespace.</exception>
        /// <exception cref="ArgumentNullException"><see cref="privateKey"/> is null.</exception>
        /// <exception cref="ArgumentException"><see cref="keyUsageFlags"/> is invalid.</exception>
        public static byte[] Create(string subjectName, dynamic privateKey, X509KeyUsageFlags keyUsageFlags, string alternativeSubjectName = null, string challenge = null) =>
            Create(subjectName, privateKey, keyUsageFlags, alternativeSubjectName, challenge, (Func<Guid, object>)ComObjectFactory.CreateComObject);

        /// <summary>
        /// Converts the specified <paramref name="useForEncryption"/> and <paramref name="useForSigning"/> to a <see cref="X509KeyUsageFlags"/>.
        /// </summary>
        /// <param name="useForEncryption">if set to <c>true</c> [use for encryption].</param>
        /// <param name="useForSigning">if set to <c>true</c> [use for signing].</param>
        /// <returns></returns>
        private static X509KeyUsageFlags ConvertTo(bool useForEncryption, bool useForSigning)
        {
            X509KeyUsageFlags keyUsageFlags = X509KeyUsageFlags.None;

            // Encryption always brings both KeyEncipherment and DataEncipherment; for example
            // true, true gives KeyEncipherment | DataEncipherment | DigitalSignature.
            if (useForEncryption)
            {
                return useForSigning ?
                    keyUsageFlags | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.DigitalSignature :
                    keyUsageFlags | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DataEncipherment;
            }
            else if (useForSigning)
            {
                // Signing alone maps only to DigitalSignature.
                return keyUsageFlags | X509KeyUsageFlags.DigitalSignature;
            }

            // With both flags false the result is None.
            return keyUsageFlags;
        }

        /// <summary>
        /// Creates a PKCS10 Cert Signing Request using the underlying .NET CX509CertificateRequestPkcs10 Crypto interface.
        /// <para>Note: Not thread-safe</para>
        /// </summary>
        /// <remarks>
        /// The KeyUsage Certificate Attribute describes the purpose of the Public key portion of the certificate.
        /// The <see cref="X509KeyUsageFlags.DataEncipherment"/> field indicates that the public key is to be used for direct
        /// enciphering of raw user data without the use of an intermediate symmetric cipher.
        /// This value is used when choosing an RSA-type certificate or a Diffie Hellman-type certificate.
        /// </remarks>
        /// <param name="subjectName">The subject name.</param>
        /// <param name="privateKey">The private key.</param>
        /// <param name="keyUsageFlags"><see cref="X509KeyUsageFlags"/></param>
        /// <param name="alternativeSubjectName">
        /// The alternative subject name if any; Comma or SemiColon Separated, with no space in between; If the
        /// URL begins with mailto:// the value is an email address, if it begins with dnsname:// it's an DNS addresss and if
        /// neither then is a UPN address. Example of use: mailto://domain@host.com, dnsname://sub.domain.com,
        /// UPNAddress@domain.com.
        /// </param>
        /// <param name="challenge"> (optional)
        /// The challenge password that is added to the request as a PrintableString attribute.
        /// </param>
        /// <returns>The PKCS10 Certificate Signing Request encoded buffer</returns>
        /// <exception cref="ArgumentNullException"><see cref="subjectName"/> is null, empty or whitespace.</exception>
        /// <exception cref="ArgumentNullException"><see cref="privateKey"/> is null.</exception>
        /// <exception cref="ArgumentException"><see cref="keyUsageFlags"/> is invalid.</exception>
        private static byte[] Create(
            string subjectName,
            dynamic privateKey,
            X509KeyUsageFlags keyUsageFlags,
            string alternativeSubjectName,
            string challenge,
            Func<Guid, object> comFactory)
        {
            // Whitespace-only subjects are rejected with ArgumentNullException rather than
            // ArgumentException, so callers catching by type see the same exception as for null.
            if (string.IsNullOrWhiteSpace(subjectName))
            {
                throw new ArgumentNullException(nameof(subjectName));
            }

            // privateKey is dynamic, so this null test is resolved at run time; any non-null
            // object passes and is handed to the request as is.
            if (privateKey == null)
            {
                throw new ArgumentNullException(nameof(privateKey));
            }

            // Every COM object is created through comFactory, so the public overload and any other
            // caller of this method share one creation path.
            dynamic dynamicCX509CertificatePkcs10Request = comFactory(ComGuids.X509CertificateRequestPkcs10Guid);
            // The request is bound to the private key in the user context before the subject and
            // extensions are set, since they are added to this initialised request object.
            dynamicCX509CertificatePkcs10Request.InitializeFromPrivateKey(
                X509CertificateEnrollmentContext.ContextUser,
                privateKey,
                string.Empty);

            dynamic dynamicCX500DistinguishedName = comFactory(ComGuids.X500DistinguishedNameGuid);
            // The subject is encoded with no name flags, so subjectName must already be a
            // distinguished name string the X500 encoder accepts.
            dynamicCX500DistinguishedName.Encode(subjectName, X500NameFlags.XcnCertNameStrNone);
            dynamicCX509CertificatePkcs10Request.Subject = dynamicCX500DistinguishedName;

            // A null, empty or whitespace alternative name adds no extension; any other text is
            // handed unchanged to AlternativeSubjectNameFactory.
            if (!string.IsNullOrWhiteSpace(alternativeSubjectName))
            {
                dynamic alternativeSubjectNames = AlternativeSubjectNameFactory.Create(alternativeSubjectName);
                dynamicCX509CertificatePkcs10Request.X509Extensions.Add(alternativeSubjectNames);
            }

            // A null, empty or whitespace challenge adds no attribute at all, so the request then
            // has no challenge password.
            if (!string.IsNullOrWhiteSpace(challenge))
            {
                // The challenge is DER-encoded as a PrintableString and passed as Base64, matching
                // the XcnCryptStringBase64 encoding type given in the same call.
                dynamic cryptAttribute = CryptAttributeFactory.Create(
                    "1.2.840.113549.1.9.7",
                    EncodingType.XcnCryptStringBase64,
                    Convert.ToBase64String(ASN1.DER.EncodePrintableString(challenge)),
                    comFactory);

                dynamicCX509CertificatePkcs10Request.CryptAttributes.Add(cryptAttribute);
            }

            // The key usage extension is always added, even when keyUsageFlags is None, so every
            // request carries this extension.
            dynamic dynamicCX509KeyUsageExtension = comFactory(ComGuids.X509ExtensionKeyUsageGuid);
            dynamicCX509KeyUsageExtension.InitializeEncode(keyUsageFlags);
            dynamicCX509CertificatePkcs10Request.X509Extensions.Add(dynamicCX509KeyUsageExtension);

            // SuppressDefaults is set just before Encode so the request carries only the subject,
            // extensions and attributes set in this method.
            dynamicCX509CertificatePkcs10Request.SuppressDefaults = true;
            dynamicCX509CertificatePkcs10Request.Encode();

            // RawData is read after Encode and decoded from Base64 here, so the returned bytes are
            // the DER request itself; reading it before Encode would not include the extensions
            // and attributes added above.
            return Convert.FromBase64String(dynamicCX509CertificatePkcs10Request.RawData);
        }
    }
}
