/*
 * Declares device group management against an ApplicationDbContext. It covers lookup by id,
 * paginated and detailed views, creation of user and child groups, and adding, removing, moving
 * and copying devices between groups. Init hands in an IGroupMappingsService, and
 * GetDeviceGroupUsage also accepts one as a parameter. Lookups are synchronous, while the add and
 * move operations are asynchronous and return a DeviceGroupResultDto.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.Services.Dto;
using Dratavo.IoT.ManagementServer.Services.GroupMappings;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IDeviceGroupService
{
    void Init(IGroupMappingsService groupMappingsService);
    List<IDeviceGroup> FindByIds(ApplicationDbContext context, IEnumerable<int> ids);
    IDeviceGroup FindById(ApplicationDbContext context, int id);
    List<DeviceGroupView> GetGroupViewByIds(ApplicationDbContext context, IEnumerable<int> ids);
    DeviceGroupDetailedView GetDetailedDeviceGroupById(ApplicationDbContext dbContext, int groupId);
    (PaginatedItems<DeviceGroupView> items, bool restricted) GetDeviceGroups(ApplicationDbContext dbContext, string query, string sortProperty, bool sortAsc, int skip, int take);
    DeviceGroupView AddUserDeviceGroup(ApplicationDbContext dbContext, string groupName, string description, int? userId);
    void UpdateDeviceGroup(ApplicationDbContext dbContext, int groupId, DeviceGroupView deviceGroupView);
    DeviceGroupView AddChildDeviceGroup(ApplicationDbContext dbContext, int parentGroupId, string groupName, string description, int userId);
    /// <summary>
    /// runGroupLevelRules defaults to true. RemoveDevicesFromGroupWithoutValidation has no such
    /// flag, takes an IList and is synchronous.
    /// </summary>
    Task RemoveDevicesFromGroupAsync(ApplicationDbContext context, int[] deviceIds, int groupId, bool runGroupLevelRules = true);
    void RemoveDevicesFromGroupWithoutValidation(ApplicationDbContext context, IList<int> deviceIds, int groupId);
    /// <summary>
    /// Takes no ApplicationDbContext, unlike most members. The result is a HashSet, so a group id
    /// appears at most once.
    /// </summary>
    HashSet<int> GetAllDeviceGroupIds(int deviceId);
    bool DeviceExistsInGroup(ApplicationDbContext dbContext, int deviceId, int groupId);
    DevicesDragDropOption CheckDragAndDropDevicesToGroupOption(ApplicationDbContext dbContext, DeviceDragDropView deviceDragDropView);
    /// <summary>
    /// skipValidation defaults to false. The overload below takes explicit source group ids instead
    /// of this flag.
    /// </summary>
    Task<DeviceGroupResultDto> MoveDevicesToGroupAsync(ApplicationDbContext dbContext, IEnumerable<int> deviceIds, int targetGroupId, bool skipValidation = false);
    Task<DeviceGroupResultDto> MoveDevicesToGroupAsync(ApplicationDbContext dbContext, IEnumerable<int> deviceIds, int targetGroupId, IEnumerable<int> sourceGroupsIds);
    Task MoveDevicesBetweenGroupsDragDropAsync(ApplicationDbContext context, DeviceDragDropView deviceDragDropView);
    /// <summary>
    /// Every flag has a default: checkIfSameRoot, throwException and runGroupLevelRules are true
    /// and isCopy is false. A call that passes only the ids and group therefore gets those
    /// settings.
    /// </summary>
    Task<DeviceGroupResultDto> AddDevicesToGroupAsync(ApplicationDbContext context, IList<int> deviceIds, int groupId, bool checkIfSameRoot = true, bool throwException = true, bool isCopy = false, bool runGroupLevelRules = true);
    IEnumerable<int> GetDeviceIdsInGroup(ApplicationDbContext context, int groupId);
    IEnumerable<DeviceTypeView> GetDeviceTypesInGroups(ApplicationDbContext context, IReadOnlyList<int> groupIds, bool includeAbstract);
    Task RemoveAllDevicesFromGroupAndSubgroupsAsync(ApplicationDbContext context, int groupId);

    Task MoveAllDevicesBetweenGroupsAsync(ApplicationDbContext context, int fromGroupId, int toGroupId);

    Task CopyAllDevicesBetweenGroupsAsync(ApplicationDbContext context, int fromGroupId, int toGroupId);
    IEnumerable<DeviceGroupView> GetRelatedGroups(ApplicationDbContext context, int groupId);
    ValueTask<DeviceGroupUsageView> GetDeviceGroupUsage(ApplicationDbContext dbContext, int groupId, IGroupMappingsService mappingsService);
    /// <summary>
    /// Like GetAllDeviceGroupIds, takes no context. It returns a full path string keyed by each
    /// group id.
    /// </summary>
    Dictionary<int, string> GetDeviceGroupFullPaths(IList<int> groupIds);
}
