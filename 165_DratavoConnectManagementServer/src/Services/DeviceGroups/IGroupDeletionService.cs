using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.DeviceGroups
{
    /// <summary>
    /// Service to aid in the deletion of Device Groups or to process dependant records to be removed or updated before deletion.
    /// </summary>
    public interface IGroupDeletionService
    {
        /// <summary>
        /// Update all the devices, rules or child group ensuring their group is changed to the parent of the deleted group.
        /// Then deletes the group.
        /// </summary>
        Task DeleteDeviceGroupAsync(ApplicationDbContext dbContext, int groupId);

        /// <summary>
        /// Update all the devices, rules or child group ensuring their group is changed to the parent of the deleted group.
        /// If the deleted device group contains subgroups, they will also be deleted. This method will also
        /// move like wise devices' groups to the root group before the deletion and similar for rules.
        /// </summary>
        Task DeleteDeviceGroupTreeAsync(ApplicationDbContext dbContext, int groupId);

        /// <summary>
        /// Gets the entities that depend on a device group, optionally including its subgroups.
        /// </summary>
        Task<EntityDependencyView> GetAllDependenciesAsync(ApplicationDbContext context, int groupId, bool includeSubgroups, bool isDelete, int take);
    }
}
