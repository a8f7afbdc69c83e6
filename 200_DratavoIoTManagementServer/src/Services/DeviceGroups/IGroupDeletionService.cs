/*
 * Declares device group deletion, either for one group or for a whole group tree by id, and
 * collects a dependency view that can include subgroups and is limited by take.
 */
using System.Threading.Tasks;

using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.DeviceGroups
{
    public interface IGroupDeletionService
    {
        Task DeleteDeviceGroupAsync(ApplicationDbContext dbContext, int groupId);
        Task DeleteDeviceGroupTreeAsync(ApplicationDbContext dbContext, int groupId);
        Task<EntityDependencyView> GetAllDependenciesAsync(ApplicationDbContext context, int groupId, bool includeSubgroups, bool isDelete, int take);
    }
}
