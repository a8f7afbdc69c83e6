/*
 * Builds a self-signed X.509 certificate through COM certificate-enrollment objects. A request is
 * initialized from privateKey and given one distinguished name, a validity window and a key-usage
 * extension. An enrollment object turns that request into a string, which is parsed as a
 * certificate and paired with rsa.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Cryptography.CertEnrol
{
    public static class SelfSignedCertificateFactory
    {
        public static X509Certificate2 Create(string subjectName, dynamic privateKey, X509KeyUsageFlags keyUsage, RSA rsa, int providerType, bool machineContext, TimeSpan validityPeriod)
        {
            // A blank or whitespace-only subject also throws ArgumentNullException, not
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(subjectName))
                throw new ArgumentNullException(nameof(subjectName));

            if (privateKey == null)
                throw new ArgumentNullException(nameof(privateKey));
            
            var certificateRequestType = ComObjectFactory.CreateComObject(ComGuids.X509CertificateRequestCertificateGuid);
            // The request is built in the machine context when machineContext is true, otherwise in
            // the user context; the providerType argument is not read here.
            certificateRequestType.InitializeFromPrivateKey(machineContext ? X509CertificateEnrollmentContext.ContextMachine : X509CertificateEnrollmentContext.ContextUser, privateKey, string.Empty);

            var distinguishedNameType = ComObjectFactory.CreateComObject(ComGuids.X500DistinguishedNameGuid);
            distinguishedNameType.Encode(subjectName, X500NameFlags.XcnCertNameStrNone);

            certificateRequestType.Subject = distinguishedNameType;
            // The same name object is set as both Subject and Issuer, which makes the certificate
            // self-signed.
            certificateRequestType.Issuer = distinguishedNameType;
            // NotBefore and NotAfter each read the clock, so the window can exceed validityPeriod
            // by the time between the two reads.
            certificateRequestType.NotBefore = DateTime.UtcNow;
            certificateRequestType.NotAfter = DateTime.UtcNow + validityPeriod;

            dynamic extUsageType = ComObjectFactory.CreateComObject(ComGuids.X509ExtensionKeyUsageGuid);
            extUsageType.InitializeEncode(keyUsage);

            certificateRequestType.X509Extensions.Add(extUsageType);
            // Encode runs only after the subject, dates and extension are all set.
            certificateRequestType.Encode();

            var certificateEnrolment = ComObjectFactory.CreateComObject(ComGuids.X509EnrollmentGuid);
            certificateEnrolment.InitializeFromRequest(certificateRequestType);

            var csr = certificateEnrolment.CreateRequest();
            
            // The request string is parsed from its UTF-8 bytes. CopyWithPrivateKey returns a new
            // certificate object, so its result has to be kept.
            var unsignedCertificate = new X509Certificate2(System.Text.Encoding.UTF8.GetBytes(csr));
            unsignedCertificate = unsignedCertificate.CopyWithPrivateKey(rsa);

            return unsignedCertificate;
        }
    }
}
