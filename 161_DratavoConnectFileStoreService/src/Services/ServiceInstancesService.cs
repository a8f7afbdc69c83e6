/*
 * Reads and updates ServiceInstances rows for this instance, identified by the configured
 * ComponentId, and for its peers. RemainingConfigUpdatesCount acts as a pending-update counter.
 * InformOtherAboutConfigUpdateAsync raises it on every other row, and
 * GetMyRemainingConfigUpdatesAsync reads this instance's value.
 * TryEmptyMyRemainingConfigUpdatesAsync later subtracts the value read earlier rather than zeroing
 * it, so increments that arrive in between are kept.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Dratavo.Connect.FileStoreService.DataAccess;
using Dratavo.Connect.FileStoreService.DataAccess.Models;
using Dratavo.Connect.FileStoreService.Options;

namespace Dratavo.Connect.FileStoreService.Services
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

        public async Task<ServiceInstance> GetMeAsync()
        {
            // Returns null when no row has this ComponentId.
            return await dbContext.ServiceInstances.FirstOrDefaultAsync(x => x.ComponentId == componentId);
        }

        public async Task<List<ServiceInstance>> GetAllButMeAsync(string excludeFqdn)
        {
            // Leaves out this instance's row and any row whose InstanceFqdn equals excludeFqdn.
            return await dbContext.ServiceInstances.Where(x => x.ComponentId != componentId && x.InstanceFqdn != excludeFqdn)
                .ToListAsync();
        }

        public async Task<List<ServiceInstance>> GetAllAsync()
        {
            return await dbContext.ServiceInstances.ToListAsync()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Increases RemainingConfigUpdatesCount on all other instances
        /// </summary>
        public async Task InformOtherAboutConfigUpdateAsync()
        {
            // The increment happens inside one UPDATE statement, so concurrent callers do not lose
            // each other's increments. The placeholders are sent as parameters. Rows already at
            // 1000000 are left alone, which caps the counter there.
            await dbContext.Database.ExecuteSqlRawAsync(@"UPDATE ServiceInstances
                SET RemainingConfigUpdatesCount = RemainingConfigUpdatesCount + 1 
                WHERE ComponentId != {0} AND RemainingConfigUpdatesCount < {1}",
            componentId, 1000000)
                .ConfigureAwait(false);
        }

        public async Task TryEmptyMyRemainingConfigUpdatesAsync(int countBeforeUpdate)
        {
            // Subtracting instead of resetting keeps updates that arrived after the read. For
            // example, read 3, another instance adds 1, and 4 - 3 leaves 1 for the next run.
            await dbContext.Database.ExecuteSqlRawAsync(@"UPDATE ServiceInstances
                SET RemainingConfigUpdatesCount = RemainingConfigUpdatesCount - {1}
                WHERE ComponentId = {0}",
            componentId, countBeforeUpdate)
                .ConfigureAwait(false);

        }

        public async Task<int> GetMyRemainingConfigUpdatesAsync()
        {
            // AsNoTracking makes the query return the database value instead of a possibly stale
            // tracked entity after the raw SQL updates.
            var me = await dbContext.ServiceInstances.AsNoTracking().FirstOrDefaultAsync(x => x.ComponentId == componentId)
                .ConfigureAwait(false);

            // A missing row counts as no pending updates.
            if (me == null)
            {
                return 0;
            }

            return me.RemainingConfigUpdatesCount;
        }
    }
}
