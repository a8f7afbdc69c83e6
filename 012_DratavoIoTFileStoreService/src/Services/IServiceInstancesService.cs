using Dratavo.IoT.FileStoreService.DataAccess.Models;

namespace Dratavo.IoT.FileStoreService.Services;

public interface IServiceInstancesService
{
    Task<List<ServiceInstance>> GetAllAsync();
    /// <summary>
    /// Number of configuration updates this instance has not yet applied.
    /// </summary>
    Task<int> GetMyRemainingConfigUpdatesAsync();
    /// <summary>
    /// Receives the count read before applying updates, so updates that arrive meanwhile are not
    /// cleared.
    /// </summary>
    Task TryEmptyMyRemainingConfigUpdatesAsync(int countBeforeUpdate);
    Task InformOtherAboutConfigUpdateAsync();
    /// <summary>
    /// Returns the current instance, throws if the database is unavailable / the instance is not registered
    /// </summary>
    Task<ServiceInstance> GetMeAsync();
    /// <summary>
    /// Matches on the given FQDN rather than on the current instance record.
    /// </summary>
    Task<List<ServiceInstance>> GetAllButMeAsync(string excludeFqdn);
}
