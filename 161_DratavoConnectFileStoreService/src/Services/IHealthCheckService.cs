/*
 * Health reporting. Variants that take an authorization value return arrays of states, while the
 * Instance variants report only the local instance, including whether the given HTTP certificate
 * thumbprints are in its trust store.
 */
using System.Threading.Tasks;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.HealthCheck;

namespace Dratavo.Connect.FileStoreService.Services;

public interface IHealthCheckService
{
    Task<HealthCheckState[]> GetHealthCheckStateAsync(string authorization);
    
    Task<HealthCheckState> GetInstanceHealthAsync();

    Task<TrustStoreCertificateState[]> GetTrustStoreCertificateStatesAsync(string authorization, string httpServerCertificateThumbprint,
        string httpRootCertificateThumbprint);
    
    Task<TrustStoreCertificateState> GetInstanceTrustStoreCertificateStateAsync(string httpServerCertificateThumbprint,
        string httpRootCertificateThumbprint);
}
