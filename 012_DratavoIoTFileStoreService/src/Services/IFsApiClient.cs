/*
 * Fetches health states for instances given by FQDN, passing on an authorization value.
 */
using Dratavo.IoT.Common.HealthCheck;
namespace Dratavo.IoT.FileStoreService.Services
{
    public interface IFsApiClient
    {
        Task<HealthCheckState[]> GetInstancesHealthAsync(string authorization, List<string> instanceFqdns);
    }
}
