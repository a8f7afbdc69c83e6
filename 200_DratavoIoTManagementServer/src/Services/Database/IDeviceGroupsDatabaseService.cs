using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <summary>
/// Device groups database service interface.
/// </summary>
public interface IDeviceGroupsDatabaseService
{
    /// <summary>
    /// Finds device groups (without parent) which match provided ids.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="ids">The list of groups' ids.</param>
    /// <returns>The list of matching device groups.</returns>
    public List<DeviceGroup> FindByIds(ApplicationDbContext context, IEnumerable<int> ids);

    /// <summary>
    /// Finds device groups (with parents) which match provided ids.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="ids">The list of groups' ids.</param>
    /// <returns>The list of matching device groups.</returns>
    public List<DeviceGroup> FindByIdsWithParent(ApplicationDbContext context, IEnumerable<int> ids);

    /// <summary>
    /// Get all device groups matching the given device Ids.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="deviceIds">The device Ids.</param>
    /// <returns>Device groups with parent groups.</returns>
    IDictionary<IDevice, IEnumerable<DeviceGroup>> FindByDeviceIdsWithParent(ApplicationDbContext context, IEnumerable<int> deviceIds);

    /// <summary>
    /// Gets device type ids of the devices in the given group.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="groupIds">The list of group Ids.</param>
    /// <returns>list of device type Ids.</returns>
    IReadOnlyCollection<int> GetDeviceTypeIdsInGroups(ApplicationDbContext context, IReadOnlyList<int> groupIds);

    /// <summary>
    /// Selects device groups paginated items.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="query">Query text for filtering.</param>
    /// <param name="sortProperty">Sorting property.</param>
    /// <param name="sortAsc">Sort as.</param>
    /// <param name="skip">How many items skip.</param>
    /// <param name="take">How many items take.</param>
    /// <returns>The device groups paginated items and groups which match the query with their ancestors.</returns>
    (PaginatedItems<DeviceGroup>, HashSet<int>) GetDeviceGroupsWithParents(
        ApplicationDbContext context,
        string query,
        string sortProperty,
        bool sortAsc,
        int skip,
        int take);
}
