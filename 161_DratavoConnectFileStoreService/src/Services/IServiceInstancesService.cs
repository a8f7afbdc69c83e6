/*
 * Access to registered service instances: listing them, finding this instance or all the others by
 * FQDN, and tracking configuration updates this instance has not yet applied.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.FileStoreService.DataAccess.Models;

namespace Dratavo.Connect.FileStoreService.Services;

public interface IServiceInstancesService
{
    Task<List<ServiceInstance>> GetAllAsync();

    Task<int> GetMyRemainingConfigUpdatesAsync();

    Task TryEmptyMyRemainingConfigUpdatesAsync(int countBeforeUpdate);

    Task InformOtherAboutConfigUpdateAsync();

    Task<ServiceInstance> GetMeAsync();
    
    Task<List<ServiceInstance>> GetAllButMeAsync(string excludeFqdn);
}
