/*
 * Client that queries other service instances by FQDN for their health states and for their trust
 * store states for a given HTTP server and root thumbprint pair, using a passed authorization
 * value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.HealthCheck;

namespace Dratavo.Connect.FileStoreService.Services;

public interface IFsApiClient
{
    Task<HealthCheckState[]> GetInstancesHealthAsync(string authorization, List<string> instanceFqdns);

    Task<TrustStoreCertificateState[]> GetInstancesTrustStoreCertificateStatesAsync(
        string authorization,
        List<string> instanceFqdns,
        string httpServerCertificateThumbprint,
        string httpRootCertificateThumbprint
    );
}
