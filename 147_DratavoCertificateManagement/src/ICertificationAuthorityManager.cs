/*
 * Declares the operations a certification authority client exposes. Certificates can be requested
 * from a template plus subject parameters, or from a PKCS#10 request given as text or raw bytes,
 * which returns the issued chain as a SignedCms. Other members fetch CA certificates, revoke a
 * certificate, test connectivity and read SCEP challenge and fingerprint values. Most overloads
 * come in pairs that differ only by an optional user credential hash.
 */
using System.Collections.Generic;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

using Dratavo.CertificateManagement.Model;

namespace Dratavo.CertificateManagement
{
    public interface ICertificationAuthorityManager
    {
        X509Certificate2 GetCertificate(CertificateTemplate certificateTemplate, IDictionary<string, string?> subjectParameters);
        X509Certificate2 GetCertificate(CertificateTemplate certificateTemplate, IDictionary<string, string?> subjectParameters, string? userCertificateCredentialHash, string? requestMessage);
        /// <summary>
        /// The CSR arrives as a string here and as raw PKCS#10 bytes in the binary variants.
        /// </summary>
        SignedCms GetCertificateChainUsingCsr(string csrData, CertificateTemplate certificateTemplate, string? userCertificateCredentialHash);
        SignedCms GetCertificateChainUsingCsr(string csrData, CertificateTemplate certificateTemplate);
        SignedCms GetCertificateChainUsingBinaryCsr(byte[] pkcs10Buffer, CertificateTemplate certificateTemplate);
        SignedCms GetCertificateChainUsingBinaryCsr(byte[] pkcs10Buffer, CertificateTemplate certificateTemplate, string? userCertificateCredentialHash);
        X509Certificate2Collection GetCACertificates();
        void RevokeCertificate(string target);
        bool TestConnection();
        bool TestConnection(string userCertificateCredentialHash);
        string? GetScepPasswordChallenge();
        string? GetScepFingerprint();
    }
}
