/*
 * Reads and updates the ServiceInstances table for this instance, which is identified by the
 * component ID from the options. It finds this instance's row and lists the others. It also
 * manages the RemainingConfigUpdatesCount counter: the counters of other instances are raised when
 * a config update is announced, and this instance lowers its own by the amount it read before
 * reloading.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Dratavo.IoT.Common.Client.Definitions;
using Dratavo.IoT.FileStoreService.DataAccess;
using Dratavo.IoT.FileStoreService.DataAccess.Models;
using Dratavo.IoT.FileStoreService.Options;

namespace Dratavo.IoT.FileStoreService.Services
{
    public class ServiceInstancesService : IServiceInstancesService
    {
        private readonly string componentId;
        private readonly FileStoreDbContext dbContext;

        public ServiceInstancesService(IOptions<FileStoreOptions> fileStoreOptions, FileStoreDbContext dbContext)
        {
            this.dbContext = dbContext;
            componentId = fileStoreOptions.Value.ComponentId;
        }

        public async Task<ServiceInstance?> GetMeAsync()
        {
            // Returns null when no row has the configured component ID.
            return await dbContext.ServiceInstances.FirstOrDefaultAsync(x => x.ComponentId == componentId);
        }

        public async Task<List<ServiceInstance>> GetAllButMeAsync(string excludeFqdn)
        {
            // A row is excluded if it matches either this component ID or the given FQDN.
            return await dbContext.ServiceInstances
                .Where(x => x.ComponentId != componentId && x.InstanceFqdn != excludeFqdn)
                .ToListAsync();
        }
        public async Task<List<ServiceInstance>> GetAllAsync()
        {
            return await dbContext.ServiceInstances.ToListAsync().ConfigureAwait(false);
        }
        
        /// <summary>
        /// Every row except this instance's gets its counter raised by one in a single SQL
        /// statement; rows already at 1000000 or above are left unchanged.
        /// </summary>
        public async Task InformOtherAboutConfigUpdateAsync()
        {
            // Everyone else needs to get a new config update
            await dbContext.Database.ExecuteSqlRawAsync(
                """
                UPDATE ServiceInstances
                SET RemainingConfigUpdatesCount = RemainingConfigUpdatesCount + 1 
                WHERE ComponentId != {0} AND RemainingConfigUpdatesCount < {1}
                """, componentId, 1000000).ConfigureAwait(false);
        }

        // This is to reduce the chance of us raise the count because someone else requested a reload
        // while we were getting files from db
        public async Task TryEmptyMyRemainingConfigUpdatesAsync(int countBeforeUpdate)
        {
            // Subtracting the count read earlier, instead of setting zero, keeps requests that
            // arrived in the meantime: if 2 was read and another instance added 1, the counter
            // goes from 3 to 1.
            await dbContext.Database.ExecuteSqlRawAsync(
                """
                UPDATE ServiceInstances
                SET RemainingConfigUpdatesCount = RemainingConfigUpdatesCount - {1}
                WHERE ComponentId = {0}
                """, componentId, countBeforeUpdate).ConfigureAwait(false);
        }

        public async Task<int> GetMyRemainingConfigUpdatesAsync()
        {
            var meEntity = await dbContext.ServiceInstances!.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ComponentId == componentId).ConfigureAwait(false);

            // When there is no row for this instance, nothing is pending, so 0 is returned.
            if (meEntity == default)
            {
                return 0;
            }
            
            return meEntity.RemainingConfigUpdatesCount;
        }
    }
}
