/*
 * Declares storage for property based group mappings: bulk creation, paged listing, update,
 * delete, enable or disable, and lookups by id or by stored property id. Two paging styles sit
 * side by side. The synchronous members return PaginatedItems built from skip and take.
 * GetAllGroupMappingsAsync returns a DataPage and also takes an SqExpress filter, the user's roles
 * query and an id list. Custom attributes and device type ids are passed with a mapping on update
 * and can be read back per mapping id.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using SqExpress;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Database service for managing Group Mappings.
/// </summary>
public interface IGroupMappingsDatabaseService
{
    void CreateMultipleGroupMappings(ApplicationDbContext context, List<CreateMultipleGroupMappingsPack> groupMappingsContainer);
    PaginatedItems<PropertyBasedGroupMaping> GetAllGroupMappings(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take);

    /// <summary>
    /// tUserRoles and id are required and follow skip and take. The filter is an SqExpress boolean
    /// expression.
    /// </summary>
    Task<DataPage<PropertyBasedGroupMaping>> GetAllGroupMappingsAsync(ApplicationDbContext context, FilterExBoolBase searchFilter, string sortProperty, bool sortAsc,
        int skip, int take, UserAllRolesQuery tUserRoles, IReadOnlyList<int> id);

    /// <summary>
    /// Returns a total count with the list. take is optional and defaults to null.
    /// </summary>
    Task<(int Count, List<PropertyBasedGroupMaping> Entities)> GetGroupMappingsByStoredPropertyIdsAsync(
        ApplicationDbContext context, List<int> ids, int? take = null);

    PropertyBasedGroupMaping UpdateGroupMapping(ApplicationDbContext context, int groupMappingId, PropertyBasedGroupMaping groupMapping, List<GroupMappingsCustomAttribute> attributeList, List<int> deviceTypeIds);
    IEnumerable<PropertyBasedGroupMaping> DeleteGroupMappings(ApplicationDbContext context, List<int> groupMappingIds);
    IEnumerable<PropertyBasedGroupMaping> GetGroupMappingsFromIds(ApplicationDbContext context, IEnumerable<int> groupMappingIds);
    IEnumerable<DeviceTypeInGroupMapping> GetAllDeviceTypeInGroupMappings(ApplicationDbContext context);
    IList<PropertyBasedGroupMaping> EnableDisableGroupMappings(ApplicationDbContext context, IEnumerable<int> groupMappingIds, bool enable);
    int GetGroupMappingHighestIndex(ApplicationDbContext context, string nameSubstring);
    PaginatedItems<PropertyBasedGroupMaping> GetGroupMappingsSortedOnCustomProperty(ApplicationDbContext context, bool sortAsc, string sortProperty, int skip, int take);
    List<int> GetAllGroupMappingIds(ApplicationDbContext context);

    Task<Dictionary<int, string>> GetGroupMappingNamesAsync(ApplicationDbContext context, List<int> mappingIdsToTake);

    Task<Dictionary<int, List<GroupMappingsCustomAttribute>>> GetCustomAttributesForMappings(
        ApplicationDbContext context,
        List<int> mappingIds);
}
