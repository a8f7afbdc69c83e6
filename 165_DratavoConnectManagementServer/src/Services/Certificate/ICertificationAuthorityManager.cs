/*
 * A factory builds an ICertificationAuthorityManager for one certificate authority template, with
 * an optional server-side authority name. The manager issues device certificates, revokes them,
 * tests its connection, and reports a thumbprint, a password challenge and a retry count with an
 * interval.
 */
using System.Security.Cryptography.X509Certificates;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates;

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    public interface ICertificationAuthorityManagerFactory
    {
        ICertificationAuthorityManager CreateManager(CertificateAuthorityTemplate certificationAuthority, string caAuthorityNameServerSide = null);
    }

    public interface ICertificationAuthorityManager
    {
        /// <summary>
        /// Takes an IDeviceMacrosResolver along with the template, so macro strings can be resolved
        /// per device while the certificate is obtained.
        /// </summary>
        Task<X509Certificate2> GetCertificateForDeviceAsync(IDeviceMacrosResolver macrosResolver, CertificateTemplate certificateTemplate, CancellationToken cancellationToken);

        void RevokeCertificate(string target);

        Task<bool> TestConnectionAsync(CancellationToken cancellationToken);

        string GetThumbprint();

        string GetPasswordChallenge();

        (int RetryCount, int RetryInterval) GetRetryInfo();
    }
}
