/*
 * Certificate operations for the service. It fetches the token-encryption and system root
 * certificates and produces the HTTP root certificate PEM through a call that guarantees
 * integrity. It deploys and activates system certificates by thumbprint, checks the trust store,
 * and applies certificate settings from configuration or from a supplied FileStoreOptions.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.FileStoreService.Options;

namespace Dratavo.Connect.FileStoreService.Services;

public interface ICertificateService
{
    Task<X509Certificate2> GetApiTokenEncryptionCertificateAsync();
    Task<string>           GetHttpRootCertificatePemGuaranteeIntegrityAsync();
    Task                   DeploySystemCertificatesAsync(CertificateBase64Dto[] certificates);
    Task ActivateSystemCertificatesAsync(string systemRootCertificateThumbprint, string httpRootCertificateThumbprint, string httpServerCertificateThumbprint);

    bool         AreHttpCertificatesInTrustStore(string httpServerCertificateThumbprint, string httpRootCertificateThumbprint);
    Task<List<X509Certificate2>> GetCertificatesAsync(params string[] thumbprints);
    Task         ApplyCertificateSettingsFromConfigAsync(FileStoreOptions? dbConfig = null);
    X509Certificate2 GetSystemRootCertificateFromDb();
}
