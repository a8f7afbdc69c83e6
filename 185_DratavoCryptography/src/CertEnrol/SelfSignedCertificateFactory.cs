/*
 * Builds a self-signed certificate through CertEnroll COM objects, then joins it with an RSA key.
 * The public Create supplies the real COM factory and a certificate-filling step, and the private
 * overload takes both as delegates. The private overload builds a request from the given private
 * key and uses one distinguished name as both subject and issuer. It sets the validity window,
 * adds key usage and optionally SHA-256, and encodes the request. An enrollment object turns it
 * into a string, and that string's UTF-8 bytes are parsed into an X509Certificate2 before the fill
 * delegate returns the final certificate.
 */
using System;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CERTENROLLLib;

namespace Dratavo.Cryptography.CertEnrol
{
    public static class SelfSignedCertificateFactory
    {
        public static X509Certificate2 Create(string subjectName, dynamic privateKey, X509KeyUsageFlags keyUsage, RSA rsa, int providerType, bool machineContext, TimeSpan validityPeriod, bool useSha2Hash = false)
        {
            // Passes the certificate and RSA key to CopyWithExportedPrivateKey and returns the
            // certificate it produces in place of the input.
            X509Certificate2 FillCertificate(RSA asymmetricAlgorithm, X509Certificate2 x509Certificate2)
            {
                x509Certificate2 = x509Certificate2.CopyWithExportedPrivateKey(asymmetricAlgorithm);
                return x509Certificate2;
            }

            return Create(subjectName, privateKey, keyUsage, rsa, providerType, machineContext, validityPeriod, (Func<Guid, object>)ComObjectFactory.CreateComObject, (Func<RSA, X509Certificate2, X509Certificate2>)FillCertificate, useSha2Hash);
        }


        private static X509Certificate2 Create(string subjectName, dynamic privateKey, X509KeyUsageFlags keyUsage, RSA rsa, int providerType, bool machineContext, TimeSpan validityPeriod, Func<Guid, object> comFactory, Func<RSA, X509Certificate2, X509Certificate2> fillCertificateFunc, bool useSha2Hash = false)
        {
            // A blank or whitespace-only name is rejected the same way as null, with
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(subjectName))
            {
                throw new ArgumentNullException(nameof(subjectName));
            }

            if (privateKey == null)
            {
                throw new ArgumentNullException(nameof(privateKey));
            }

            dynamic cx509CertificateRequestCertificate = comFactory(ComGuids.X509CertificateRequestCertificateGuid);
            // The request uses the machine enrollment context when machineContext is true,
            // otherwise the user context. The empty string means no template is used.
            cx509CertificateRequestCertificate.InitializeFromPrivateKey(machineContext ? X509CertificateEnrollmentContext.ContextMachine : X509CertificateEnrollmentContext.ContextUser, privateKey, string.Empty);

            dynamic dn = comFactory(ComGuids.X500DistinguishedNameGuid);
            dn.Encode(subjectName, X500NameFlags.XcnCertNameStrNone);
            cx509CertificateRequestCertificate.Subject = dn;
            // Making the issuer the same name object as the subject is what makes the certificate
            // self-signed.
            cx509CertificateRequestCertificate.Issuer = dn;
            cx509CertificateRequestCertificate.NotBefore = DateTime.UtcNow;
            // UtcNow is read a second time here, so a 30-day period gives a NotAfter about 30 days
            // after NotBefore, plus the few moments between the two reads.
            cx509CertificateRequestCertificate.NotAfter = DateTime.UtcNow + validityPeriod;

            dynamic keyUsageExt = comFactory(ComGuids.X509ExtensionKeyUsageGuid);
            keyUsageExt.InitializeEncode(keyUsage);
            cx509CertificateRequestCertificate.X509Extensions.Add(keyUsageExt);
            // Without the flag, HashAlgorithm is left unset and the request object's default hash
            // applies.
            if (useSha2Hash)
            {
                CObjectId hashObjectId = new CObjectId();
                hashObjectId.InitializeFromAlgorithmName(ObjectIdGroupId.XCN_CRYPT_HASH_ALG_OID_GROUP_ID, ObjectIdPublicKeyFlags.XCN_CRYPT_OID_INFO_PUBKEY_ANY, AlgorithmFlags.AlgorithmFlagsNone, "SHA256");
                cx509CertificateRequestCertificate.HashAlgorithm = hashObjectId;
            }
            // Encoding must follow every property and extension change, because the enrollment
            // object below is initialized from the encoded request.
            cx509CertificateRequestCertificate.Encode();

            dynamic objectX509Enroll = comFactory(ComGuids.X509EnrollmentGuid);
            objectX509Enroll.InitializeFromRequest(cx509CertificateRequestCertificate);

            var certCsr = objectX509Enroll.CreateRequest();

            var publicKeyBytes = new X509Certificate2(Encoding.UTF8.GetBytes(certCsr));

            return fillCertificateFunc(rsa, publicKeyBytes);
        }

    }
}
