using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Describes device groups database service. This service encapsulates access to database's Device Groups and all its dependants.
/// </summary>
public interface IDeviceGroupsDatabaseService
{
    /// <summary>
    /// Returns a list of device groups given their IDs.
    /// </summary>
    /// <param name="context">Database context to be used for retrieval.</param>
    /// <param name="ids">List of device group IDs.</param>
    /// <remarks>
    /// Despite the signature, this method fully supports <see cref="DeviceGroup"/> hierarchies.
    /// </remarks>
    /// <returns>List of device groups, not in any particular order.</returns>
    List<DeviceGroup> FindByIds(ApplicationDbContext context, IEnumerable<int> ids);

    /// <summary>
    /// Returns a list of device groups given their IDs. This list also includes all the parent groups of the matching IDs.
    /// </summary>
    /// <param name="context">Database context to be used for retrieval.</param>
    /// <param name="ids">List of device group IDs.</param>
    /// <remarks>
    /// Despite the signature, this method fully supports <see cref="DeviceGroup"/> hierarchies.
    /// </remarks>
    /// <returns>List of device groups, not in any particular order.</returns>
    List<DeviceGroup?> FindByIdsWithParent(ApplicationDbContext context, IEnumerable<int> ids);

    /// <summary>
    /// Returns a mapping of device to their group, indexed by device ID.
    /// </summary>
    /// <param name="context">Database context to be used for retrieval.</param>
    /// <param name="deviceIds">List of device IDs.</param>
    /// <remarks>
    /// Despite the signature, this method fully supports <see cref="DeviceGroup"/> hierarchies.
    /// </remarks>
    /// <returns>Device indexed dictionary of device groups.</returns>
    IDictionary<IDevice, IEnumerable<DeviceGroup?>> FindByDeviceIdsWithParent(
        ApplicationDbContext context,
        IEnumerable<int> deviceIds);

    /// <summary>
    /// Returns a list of device type IDs that exist in any of the given device groups.
    /// </summary>
    /// <param name="context">Database context to be used for retrieval.</param>
    /// <param name="groupIds">List of device group IDs.</param>
    /// <returns>List of unique device type IDs, or an empty list if no devices exist in any of the given device groups.</returns>
    IReadOnlyCollection<int> GetDeviceTypeIdsInGroups(ApplicationDbContext context, IReadOnlyCollection<int> groupIds);

    /// <summary>
    /// Gets the query result and a hash set containing the Ci of all the groups plus the ci of all the parent groups involved in the query.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="query">The attribute to search for. Can be null, in which case all server groups are returned.</param>
    /// <param name="sortProperty">The column to perform sorting of the returned group items.</param>
    /// <param name="sortAsc">Boolean value whether to perform ascending order sorting.</param>
    /// <param name="skip">The number of items to skip.</param>
    /// <param name="take">The numbers of items to fetch.</param>
    /// <returns>A tuple which has the paginated items and hash set of Ci of any intermediate groups created by the query</returns>
    (PaginatedItems<DeviceGroup> Groups, HashSet<int> AllowedGroupIds) GetDeviceGroupsWithParents(
        ApplicationDbContext context,
        string? query,
        string sortProperty,
        bool sortAsc,
        int skip,
        int take);
}
