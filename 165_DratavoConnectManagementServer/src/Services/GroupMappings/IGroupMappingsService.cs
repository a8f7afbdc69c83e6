using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using Dratavo.Connect.ManagementServer.WebEntities.GroupMappings;

namespace Dratavo.Connect.ManagementServer.Services.GroupMappings;

/// <summary>
/// Assigns devices to groups by mapping conditions and keeps a cached copy of the mapping
/// definitions.
/// </summary>
public interface IGroupMappingsService
{
    /// <summary>
    /// Starts the group mapping service.
    /// </summary>
    void Run();
    /// <summary>
    /// When deleteAll is true, existing mappings are removed before the new ones are created;
    /// userId records who made the change.
    /// </summary>
    void CreateMultipleGroupMappings(ApplicationDbContext context, List<GroupMappingView> groupMappingViews, bool deleteAll, int userId);
    /// <summary>
    /// The id list restricts the result; sortOnCustomAttributes sorts on custom attributes instead
    /// of standard columns.
    /// </summary>
    Task<PaginatedItems<GroupMappingView>> GetAllGroupMappings(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take, bool sortOnCustomAttributes, FilterExBoolBase searchFilter, IReadOnlyList<int> id);
    /// <summary>
    /// Streaming export query. Returns an IAsyncEnumerable that streams group mapping rows in batches to avoid loading all records into memory.
    /// Similar to GetDevicesInfoQueryForExport but for group mapping entities.
    /// </summary>
    IAsyncEnumerable<IReadOnlyList<string>> GetGroupMappingsExportData(ApplicationDbContext context, string sortProperty, bool sortAsc, FilterExBoolBase searchFilter, IReadOnlyList<int> id);
    /// <summary>
    /// Changes mapping definitions, so the cached definitions need a reload.
    /// </summary>
    void DeleteGroupMappings(ApplicationDbContext context, List<int> groupMappingIds);
    /// <summary>
    /// Replaces the mapping's definition with the given view, which also means reloading the cached
    /// definitions.
    /// </summary>
    void UpdateGroupMapping(ApplicationDbContext context, int groupMappingId, GroupMappingView groupMappingView);
    /// <summary>
    /// Executes group mapping evaluation for a single device.
    /// Called by DeviceUpdateBroadcastService, which already knows the updatedProperties
    /// from the device property update event, making it a targeted and efficient evaluation.
    ///
    /// </summary>
    /// <param name="deviceId">The ID of the device to evaluate group mappings for</param>
    /// <param name="updatedProperties">Property IDs that have just been updated for this specific device.
    /// Only group mappings that reference these properties in their conditions will be evaluated for this device.</param>
    void ExecuteGroupMappingDevice(int deviceId, HashSet<string> updatedProperties);
    /// <summary>
    /// Executes group mapping evaluation for a set of devices of the same type (probably, as current implementation assumes that.
    /// It is just more properly reflect the set of device IDs parameter, along with overall intention).
    /// </summary>
    /// <param name="deviceIds">The IDs of the device to evaluate group mappings for</param>
    void ExecuteGroupMappingDeviceForced(IEnumerable<int> deviceIds);
    /// <summary>
    /// Force executes group mapping evaluation for a single device, ignoring updatedProperties and using empty HashSet instead.
    /// All enabled group mappings will be evaluated for the device regardless of device type or updated properties.
    /// </summary>
    /// <param name="deviceId">The ID of the device to evaluate group mappings for</param>
    void ExecuteGroupMappingDeviceForced(int deviceId);
    /// <summary>
    /// Determines whether group mapping evaluation should be triggered for a device based on whether any of
    /// the updated properties are referenced in any enabled group mapping conditions for that device type.
    /// Serves as an efficient pre-filter to avoid unnecessary evaluation cycles.
    /// </summary>
    /// <param name="deviceTypeId">The device type ID to check group mappings against</param>
    /// <param name="updatedProperties">Set of property IDs that have been updated for the device</param>
    /// <returns>True if any updated property is referenced in any enabled group mapping for the device type, false otherwise</returns>
    bool ShouldEvaluateGroupMapping(int deviceTypeId, HashSet<string> updatedProperties);
    /// <summary>
    /// Evaluates every device, so it costs more than the per-device and pre-filtered paths.
    /// </summary>
    void ExecuteGroupMappingForAllDevices();
    /// <summary>
    /// Toggles mappings, changing which ones ShouldEvaluateGroupMapping and
    /// IsGroupIdUsedByAnyMapping take into account.
    /// </summary>
    void EnableDisableGroupMappings(ApplicationDbContext context, List<int> groupMappingIds, bool enable);
    /// <summary>
    /// Returns the highest numeric index among mappings whose name contains the substring, used to
    /// give new names distinct suffixes.
    /// </summary>
    int GetGroupMappingHighestIndex(ApplicationDbContext context, string nameSubstring);
    /// <summary>
    /// Checks if a fixed assignment group ID is referenced by any enabled group mapping.
    /// </summary>
    bool IsGroupIdUsedByAnyMapping(int groupId);

    /// <summary>
    /// Loads or refreshes the cached group mapping definitions (DeviceTypeIds per mapping) from the database.
    /// Called at startup and after any CRUD operation that changes mapping definitions.
    /// Also subscribes to EF change tracking on GroupMapping and GroupMappingDeviceType entities.
    /// </summary>
    /// <param name="context">Optional DbContext. If null, a new scope is created automatically.</param>
    void LoadGroupMappingDefinitions(ApplicationDbContext? context = null);

    /// <summary>
    /// Returns one mapping name per group ID from enabled group mappings.
    /// Used for Dynamic Group validation to check if a dynamic group has any enabled mapping.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="groupIds">List of group IDs to check.</param>
    /// <param name="take">Maximum number of group IDs with mappings to return (default 21).</param>
    /// <returns>Tuple containing dictionary of group ID to mapping name, and total count of group IDs with mappings.</returns>
    Task<(Dictionary<int, string>, int)> GetGroupMappingsWithGroupIdsAsync(
        ApplicationDbContext context,
        List<int> groupIds,
        int take);
}
