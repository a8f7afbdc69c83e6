/*
 * Declares device group operations: lookup and paging of groups, creating groups and child groups,
 * editing them, and moving, copying, adding and removing devices. It also covers usage, path and
 * device type queries, plus a change event. Init takes an IGroupMappingsService, and
 * GetDeviceGroupUsage accepts one as a parameter as well. Most methods take the caller's
 * ApplicationDbContext; GetAllDeviceGroupIds and GetDeviceGroupFullPaths take none.
 */
namespace Dratavo.Connect.ManagementServer.Services;

using Database;
using Dto;
using DataStructures.ManagementServerEntities;
using GroupMappings;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using WebEntities;
using DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ProtocolDefinitions.Models.State;

public interface IDeviceGroupService
{
    void Init(IGroupMappingsService groupMappingsService);

    /// <summary>
    /// Returns a list for a batch of ids, while FindById below returns null when there is nothing
    /// to return.
    /// </summary>
    List<IDeviceGroup> FindByIds(ApplicationDbContext context, IEnumerable<int> ids);

    IDeviceGroup? FindById(ApplicationDbContext context, int id);

    List<DeviceGroupView> GetGroupViewByIds(ApplicationDbContext context, IEnumerable<int> ids);

    DeviceGroupDetailedView GetDetailedDeviceGroupById(ApplicationDbContext dbContext, int groupId);

    (PaginatedItems<DeviceGroupView> deviceGroups, bool isRestricted) GetDeviceGroups(
        ApplicationDbContext dbContext,
        string query,
        string sortProperty,
        bool sortAsc,
        int skip,
        int take);

    /// <summary>
    /// userId is nullable here but required in AddChildDeviceGroup.
    /// </summary>
    DeviceGroupView AddUserDeviceGroup(ApplicationDbContext dbContext, string groupName, string? description, int? userId);

    void UpdateDeviceGroup(ApplicationDbContext dbContext, int groupId, DeviceGroupView deviceGroupView);

    DeviceGroupView AddChildDeviceGroup(ApplicationDbContext dbContext, int parentGroupId, string groupName, string? description, int userId);

    /// <summary>
    /// runGroupLevelRules defaults to true. The WithoutValidation variant below is synchronous and
    /// takes an IList instead of an array.
    /// </summary>
    Task RemoveDevicesFromGroupAsync(ApplicationDbContext context, int[] deviceIds, int groupId, bool runGroupLevelRules = true);

    void RemoveDevicesFromGroupWithoutValidation(ApplicationDbContext context, IList<int> deviceIds, int groupId);

    /// <summary>
    /// Takes only a device id and no context, and returns a set, so the ids have no order or
    /// duplicates.
    /// </summary>
    HashSet<int> GetAllDeviceGroupIds(int deviceId);

    bool DeviceExistsInGroup(ApplicationDbContext dbContext, int deviceId, int groupId);

    DevicesDragDropOption CheckDragAndDropDevicesToGroupOption(ApplicationDbContext dbContext, DeviceDragDropView deviceDragDropView);

    /// <summary>
    /// This overload has skipValidation, which defaults to false. The overload below takes explicit
    /// source group ids instead.
    /// </summary>
    Task<DeviceGroupResultDto> MoveDevicesToGroupAsync(ApplicationDbContext dbContext, IEnumerable<int> deviceIds, int targetGroupId, bool skipValidation = false);

    Task<DeviceGroupResultDto> MoveDevicesToGroupAsync(ApplicationDbContext dbContext, IEnumerable<int> deviceIds, int targetGroupId, IEnumerable<int> sourceGroupsIds);

    Task MoveDevicesBetweenGroupsDragDropAsync(ApplicationDbContext context, DeviceDragDropView deviceDragDropView);

    /// <summary>
    /// Has four optional flags that are easy to confuse: checkIfSameRoot defaults to true,
    /// throwException to true, isCopy to false and runGroupLevelRules to true. Named arguments keep
    /// call sites clear.
    /// </summary>
    Task<DeviceGroupResultDto> AddDevicesToGroupAsync(ApplicationDbContext context, IList<int> deviceIds, int groupId, bool checkIfSameRoot = true, bool throwException = true, bool isCopy = false, bool runGroupLevelRules = true);

    IEnumerable<int> GetDeviceIdsInGroupPermissionsFiltered(ApplicationDbContext context, int groupId);

    /// <summary>
    /// includeAbstract has no default, so every caller must choose.
    /// </summary>
    IEnumerable<DeviceTypeView> GetDeviceTypesInGroups(ApplicationDbContext context, IReadOnlyList<int> groupIds, bool includeAbstract);

    Task RemoveAllDevicesFromGroupAndSubgroupsAsync(ApplicationDbContext context, int groupId);

    Task MoveAllDevicesBetweenGroupsAsync(ApplicationDbContext context, int fromGroupId, int toGroupId);

    Task CopyAllDevicesBetweenGroupsAsync(ApplicationDbContext context, int fromGroupId, int toGroupId);

    IEnumerable<DeviceGroupView> GetRelatedGroups(ApplicationDbContext context, int groupId);

    /// <summary>
    /// Receives the mappings service as an argument even though Init also supplies one.
    /// </summary>
    ValueTask<DeviceGroupUsageView> GetDeviceGroupUsage(ApplicationDbContext dbContext, int groupId, IGroupMappingsService mappingsService);

    /// <summary>
    /// Takes no context and returns strings keyed by int, one entry per requested group id.
    /// </summary>
    Dictionary<int, string> GetDeviceGroupFullPaths(IList<int> groupIds);

    /// <summary>
    /// Subscribers receive a sequence of ints for each change.
    /// </summary>
    event Action<IEnumerable<int>> OnDeviceGroupChanged;
}
