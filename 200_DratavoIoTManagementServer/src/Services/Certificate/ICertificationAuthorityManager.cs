/*
 * Works with one certificate authority: issuing a device certificate from a template, with macros
 * resolved by the supplied resolver, revoking, testing connectivity, and reading thumbprint,
 * password challenge and retry settings.
 */
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    public interface ICertificationAuthorityManager
    {
        Task<X509Certificate2> GetCertificateForDeviceAsync(
            IDeviceMacrosResolver macrosResolver,
            CertificateTemplate certificateTemplate, CancellationToken cancellationToken);
        void RevokeCertificate(string target);

        Task<bool> TestConnectionAsync(CancellationToken cancellationToken);

        string GetThumbprint();
        string GetPasswordChallenge();
        (int attempts, int mSTimeout) GetRetryInfo();
    }
}
