/*
 * Reports health as an array of states, given an authorization value, or as one instance state.
 */
using Dratavo.IoT.Common.HealthCheck;

namespace Dratavo.IoT.FileStoreService.Services;
public interface IHealthCheckService
{
    Task<HealthCheckState[]> GetHealthCheckStateAsync(string authorization);
    Task<HealthCheckState> GetInstanceHealthAsync();
}
