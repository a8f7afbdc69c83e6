using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.GroupMappings;

namespace Dratavo.IoT.ManagementServer.Services.GroupMappings;

/// <summary>
/// Run is documented as once-only at startup. The per-device Execute methods take no database
/// context, unlike the create, update and delete members.
/// </summary>
public interface IGroupMappingsService
{
    /// <summary>
    /// Populates Data to used by GroupMapping.
    /// This function needs to be run exactly once, and only at start up.
    /// </summary>
    void Run();

    /// <summary>
    /// Creates a list of groups mapping.
    /// </summary>
    void CreateMultipleGroupMappings(ApplicationDbContext context, List<GroupMappingView> groupMappingViews, bool deleteAll, int userId);

    /// <summary>
    /// Gets all group mappings.
    /// </summary>
    Task<PaginatedItems<GroupMappingView>> GetAllGroupMappings(ApplicationDbContext context,
        string sortProperty, bool sortAsc, int skip, int take, bool sortOnCustomAttributes,
        FilterExBoolBase? searchFilter, IReadOnlyList<int> id);

    /// <summary>
    /// Gets all group mappings' exportable columns.
    /// </summary>
    IAsyncEnumerable<IReadOnlyList<string>> GetGroupMappingsExportData(ApplicationDbContext context,
        string sortProperty, bool sortAsc, FilterExBoolBase? searchFilter, IReadOnlyList<int> id);

    /// <summary>
    /// Deletes group mappings.
    /// </summary>
    void DeleteGroupMappings(ApplicationDbContext context, List<int> groupMappingIds);

    /// <summary>
    /// Updates a group mapping.
    /// </summary>
    void UpdateGroupMapping(ApplicationDbContext context, int groupMappingId, GroupMappingView groupMappingView);

    /// <summary>
    /// To be called when New Device is added or existing device properties are edited.
    /// </summary>
    /// <param name="deviceId">Device Id of device.</param>
    /// <param name="updatedProperties">Updated properties of device.</param>
    void ExecuteGroupMappingDevice(int deviceId, HashSet<string>? updatedProperties);

    /// <summary>
    /// Executes the group mapping evaluation for a batch of devices by forcing evaluation.
    /// </summary>
    /// <param name="deviceIds">The list of device IDs to execute group mapping evaluation for.</param>
    /// <remarks>
    /// This method enqueues a batch-update task which will bypass property update checks and execute
    /// the group mapping evaluation for all provided device IDs as a single operation.
    /// </remarks>
    void ExecuteGroupMappingDeviceForced(IEnumerable<int> deviceIds);

    /// <summary>
    /// Single-device counterpart of the batch overload above. "Forced" means the property-change
    /// check is bypassed, as that overload describes.
    /// </summary>
    void ExecuteGroupMappingDeviceForced(int deviceId);

    /// <summary>
    /// Check if Group Mapping Group Evaluation should be execute or not.
    /// </summary>
    /// <param name="deviceTypeId">Device type id.</param>
    /// <param name="updatedProperties">Updated properties of the device</param>
    /// <returns>Boolean value</returns>
    bool ShouldEvaluateGroupMapping(int deviceTypeId, HashSet<string> updatedProperties);

    /// <summary>
    /// To be called when an admin wants to run group mapping on all devices.
    /// </summary>
    void ExecuteGroupMappingForAllDevices();

    /// <summary>
    /// Enables or disables group mappings and applies the selected change to all of them.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="groupMappingIds">List of group mapping IDs who are to be enabled/disabled.</param>
    /// <param name="enable">True if selected mappings need to be enabled and false, when they need to be disabled.</param>
    void EnableDisableGroupMappings(ApplicationDbContext context, List<int> groupMappingIds, bool enable);

    /// <summary>
    /// Group Mapping name is induced with index during creation. This function leverages that.
    /// </summary>
    /// <param name="context">DB Context.</param>
    /// <param name="nameSubstring">
    /// The substring that is common to name of all the mappings, in a batch.
    /// For example substring of all names is "group for admins".
    /// So, it will match "group for admins 1", "group for admins 2" and signal 2 as the highest index.
    /// </param>
    /// <returns>
    /// <para>
    /// Index part of name of group mapping with highest index.
    /// If there is none, it returns 0.
    /// </para>
    /// <para>Refer to the examples in the description of the nameSubstring parameter.</para>
    /// </returns>
    int GetGroupMappingHighestIndex(ApplicationDbContext context, string nameSubstring);

    /// <summary>
    /// Check if a group id is being used in an existing group mapping or not.
    /// </summary>
    /// <param name="groupId"></param>
    /// <returns>True if the group is used in an existing group mapping, otherwise false.</returns>
    bool IsGroupIdUsedByAnyMapping(int groupId);

    /// <summary>
    /// Gets all devices with device mappings
    /// </summary>
    /// <param name="context"></param>
    void LoadGroupMappingDefinitions(ApplicationDbContext? context = null);

    /// <summary>
    /// Gets group mappings with group IDs up to a specified limit.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="groupIds">The list of group IDs to search for.</param>
    /// <param name="take">The maximum number of group mappings to return.</param>
    /// <returns>A tuple containing a dictionary of group mappings (id/name pairs) and the total count.</returns>
    Task<(Dictionary<int, string> GroupMappings, int TotalCount)> GetGroupMappingsWithGroupIdsAsync(ApplicationDbContext context, List<int> groupIds, int take);
}
