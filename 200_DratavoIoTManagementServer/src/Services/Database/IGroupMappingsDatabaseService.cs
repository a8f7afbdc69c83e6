using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.Services.GroupMappings;
using Dratavo.IoT.ManagementServer.WebEntities;
using SqExpress;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <summary>
/// Group mapping database service interface.
/// </summary>
public interface IGroupMappingsDatabaseService
{
    /// <summary>
    /// Creates multiple Group Mappings.
    /// </summary>
    /// <param name="context">The Database context.</param>
    /// <param name="groupMappingsContainer">The Group mappings container entity.</param>
    void CreateMultipleGroupMappings(ApplicationDbContext context, List<CreateMultipleGroupMappingsPack> groupMappingsContainer);

    /// <summary>
    /// Gets all group mappings paginated items.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="sortProperty">Sorting property.</param>
    /// <param name="sortAsc">Sort as.</param>
    /// <param name="skip">How many items skip.</param>
    /// <param name="take">How many items take.</param>
    /// <returns>Paginated group mappings.</returns>
    PaginatedItems<PropertyBasedGroupMaping> GetAllGroupMappings(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take);

    /// <summary>
    /// Gets all Group Mappings Async.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="searchFilter">Search Filter.</param>
    /// <param name="sortProperty">Sort Property.</param>
    /// <param name="sortAsc">Sort Ascending.</param>
    /// <param name="skip">Skip.</param>
    /// <param name="take">Take.</param>
    /// <param name="tUserRoles">user roles </param>
    /// <param name="id"> group mapping id </param>
    /// <returns>Getting All Group Mappings.</returns>
    Task<DataPage<PropertyBasedGroupMaping>> GetAllGroupMappingsAsync(ApplicationDbContext context, FilterExBoolBase searchFilter, string sortProperty, bool sortAsc, int skip, int take, UserAllRolesQuery tUserRoles, IReadOnlyList<int> id);

    /// <summary>
    /// Gets top group mapping items list with given stored property ids.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="ids">The stored property's ids.</param>
    /// <param name="take">Count of group mappings taken.</param>
    /// <returns>Task about total count and list of group mappings.</returns>
    Task<(int totalCount, List<PropertyBasedGroupMaping> items)> GetGroupMappingsByStoredPropertyIdsAsync(ApplicationDbContext context, List<int> ids, int? take = null);

    /// <summary>
    /// Updates a group mapping.
    /// </summary>
    /// <param name="context">the database context.</param>
    /// <param name="groupMappingId">the group mapping id.</param>
    /// <param name="groupMapping">the group mapping.</param>
    /// <param name="attributeList">The attribute list.</param>
    /// <param name="deviceTypeIds">The device type id list.</param>
    /// <returns>the updated group mapping.</returns>
    PropertyBasedGroupMaping UpdateGroupMapping(
        ApplicationDbContext context,
        int groupMappingId,
        PropertyBasedGroupMaping groupMapping,
        List<GroupMappingsCustomAttribute> attributeList,
        List<int> deviceTypeIds);

    /// <summary>
    /// Delete group mappings.
    /// </summary>
    /// <param name="context">the database context.</param>
    /// <param name="groupMappingIds">the group mapping ids.</param>
    /// <returns>the updated group mappings.</returns>
    IEnumerable<PropertyBasedGroupMaping> DeleteGroupMappings(ApplicationDbContext context, List<int> groupMappingIds);

    /// <summary>
    /// Gets the group mappings given their ids.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="groupMappingIds">Collection of group mapping ids.</param>
    /// <returns>Collection of group mappings.</returns>
    IEnumerable<PropertyBasedGroupMaping> GetGroupMappingsFromIds(ApplicationDbContext context, IEnumerable<int> groupMappingIds);

    /// <summary>
    /// Gets all device type in group mappings.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <returns>Collection of device type in group mappings.</returns>
    IEnumerable<DeviceTypeInGroupMapping> GetAllDeviceTypeInGroupMappings(ApplicationDbContext context);

    /// <summary>
    /// Enables/disables specified group mappings by ids.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="groupMappingIds">The group mapping ids.</param>
    /// <param name="enable">Whether to enable or disable.</param>
    /// <returns>The updated group mappings.</returns>
    IList<PropertyBasedGroupMaping> EnableDisableGroupMappings(ApplicationDbContext context, IEnumerable<int> groupMappingIds, bool enable);

    /// <summary>
    /// Gets the highest auto naming group mapping index for the given default name substring.
    /// </summary>
    /// <param name="context">The Database context.</param>
    /// <param name="nameSubstring">The default name substring.</param>
    /// <returns>The highest index.</returns>
    int GetGroupMappingHighestIndex(ApplicationDbContext context, string nameSubstring);

    /// <summary>
    /// Gets group mappings sorted by custom property and return corresponding part based on pagination parameters.
    /// </summary>
    /// <param name="context">The Database context.</param>
    /// <param name="sortAsc">Sort as.</param>
    /// <param name="sortProperty">Sorting property.</param>
    /// <param name="skip">How many items skip.</param>
    /// <param name="take">How many items take.</param>
    /// <returns>Corresponding part of sorted by custom property sorted list of group mappings.</returns>
    PaginatedItems<PropertyBasedGroupMaping> GetGroupMappingsSortedOnCustomProperty(ApplicationDbContext context, bool sortAsc, string sortProperty, int skip, int take);

    /// <summary>
    /// Gets all group mapping ids.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <returns>Collection of group mappings ids.</returns>
    List<int> GetAllGroupMappingIds(ApplicationDbContext context);

    /// <summary>
    /// Retrieves the group mapping names for a collection of group mapping IDs.
    /// </summary>
    /// <param name="context">The Database context.</param>
    /// <param name="mappingIdsToTake">A collection of group mapping IDs to retrieve names for.</param>
    /// <returns>A dictionary mapping group mapping IDs to their corresponding names.</returns>
    Task<Dictionary<int, string>> GetGroupMappingNamesAsync(ApplicationDbContext context, List<int> mappingIdsToTake);

    /// <summary>
    /// Gets the custom attributes assosciate with the group mappings.
    /// </summary>
    /// <param name="context">The Database context.</param>
    /// <param name="mappingIds">Collection of mapping ids.</param>
    /// <returns>A dictionary mapping group mapping IDs to their corresponding custom attributes.</returns>
    Task<Dictionary<int, List<GroupMappingsCustomAttribute>>> GetCustomAttributesForMappings(ApplicationDbContext context, List<int> mappingIds);
}
