/*
 * Declares device operations: a synchronous Run, deletion, state and image reads, and unapproved
 * and deleted lists. It also covers updates, usage and dependency queries, listings, compliance
 * info, status and compliance history, and loading renderer definitions. Deletion has three entry
 * points: DeleteDevicesAsync, DeleteAllDevicesInGroupAndSubgroupsAsync and HardDeleteDeviceAsync.
 * Listing comes in three shapes: an explicit id list with group memberships passed in, a paged
 * string search, and a paged FilterExBoolBase query that also returns the filtered group ids.
 */
namespace Dratavo.Connect.ManagementServer.Services;

using DataStructures.ManagementServerEntities;
using DataStructures.SystemComponentEntities;
using Database;
using DataStructures.Permissions;
using Utilities.Pagination;
using WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using WebEntities.DeviceViews;
using Dratavo.Connect.Common.Databases;

public interface IDevicesService
{
    /// <summary>
    /// Synchronous and takes no arguments.
    /// </summary>
    void Run();

    Task DeleteDevicesAsync(
        ApplicationDbContext context,
        IList<int> deviceIds);

    StateLite GetDeviceState(
        ApplicationDbContext context,
        int deviceId);

    /// <summary>
    /// Returns a named tuple of the page and a count that includes child groups. GetDeletedDevices
    /// below has the same shape.
    /// </summary>
    ValueTask<(PaginatedItems<UnapprovedDeviceView> Devices, int CountWithChildGroups)> GetUnApprovedDevices(
        ApplicationDbContext context,
        string? query,
        string sortProperty, bool sortAsc,
        int skip, int take);

    ValueTask<(PaginatedItems<UnapprovedDeviceView> Devices, int CountWithChildGroups)> GetDeletedDevices(
        ApplicationDbContext context,
        string? query,
        string sortProperty, bool sortAsc,
        int skip, int take);

    Task UpdateDevice(
        ApplicationDbContext context,
        int deviceId,
        DeviceView device);

    /// <summary>
    /// Takes a collection of device ids and returns one DeviceUsageView for all of them.
    /// </summary>
    ValueTask<DeviceUsageView> GetDeviceUsageUnion(
        ApplicationDbContext context,
        IReadOnlyCollection<int> deviceIds);

    (byte[], string) GetDeviceImage(ApplicationDbContext context, int deviceId);

    (byte[], string, int) GetDeviceCarouselImage(ApplicationDbContext context, int deviceId, int index);

    /// <summary>
    /// deviceInDeviceGroups is supplied by the caller. GetDeviceInDeviceGroups at the end returns
    /// that same collection type.
    /// </summary>
    ValueTask<IEnumerable<DeviceView>> GetDevices(
        ApplicationDbContext context,
        IReadOnlyList<int> deviceIds,
        ICollection<DeviceInDeviceGroup> deviceInDeviceGroups,
        bool evaluateHideCondition,
        bool filterOutInaccessibleDevices,
        IReadOnlyList<string> deviceStatePropIds);

    /// <summary>
    /// Takes a single group id. Unlike DeleteDevicesAsync, the caller passes no device ids.
    /// </summary>
    Task DeleteAllDevicesInGroupAndSubgroupsAsync(ApplicationDbContext context, int groupId);

    /// <summary>
    /// isDelete and take have no defaults, so every caller must choose them.
    /// </summary>
    Task<EntityDependencyView> GetAllDependenciesAsync(
        ApplicationDbContext context,
        List<int> deviceIds,
        bool isDelete,
        int take);

    /// <summary>
    /// take is nullable, getDevicePerms defaults to true, and the call can be cancelled through the
    /// token.
    /// </summary>
    ValueTask<PaginatedItems<DeviceView>> GetDevices(
        ApplicationDbContext context,
        int? permUserId,
        bool? includeDeleted,
        int[] groupIds,
        int[] deviceTypeIds,
        bool includeSubGroups,
        string? query,
        string sortProperty,
        bool sortAsc,
        int skip,
        int? take,
        bool evaluateHideCondition,
        IReadOnlyList<string> deviceStatePropIds,
        bool getDevicePerms = true,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A Task-based variant whose query is a nullable FilterExBoolBase instead of a string. It also
    /// returns the list of filtered group ids.
    /// </summary>
    Task<(PaginatedItems<DeviceView> Devices, List<int> FilteredGroups)> GetDevicesAsync(
    ApplicationDbContext context,
    int? permUserId,
    bool? includeDeleted,
    int[] groupIds,
    int[] deviceTypeIds,
    bool includeSubGroups,
    FilterExBoolBase? query,
    string sortProperty,
    bool sortAsc,
    int skip,
    int? take,
    bool evaluateHideCondition,
    IReadOnlyList<string> deviceStatePropIds,
    bool getDevicePerms = true,
    CancellationToken cancellationToken = default);

    /// <summary>
    /// All query input comes in one ComplianceInfoQueryView.
    /// </summary>
    ValueTask<PaginatedItems<ComplianceInfoResultView>> GetDeviceComplianceInfo(
        ApplicationDbContext context,
        ComplianceInfoQueryView query);

    /// <summary>
    /// Synchronous and takes no context.
    /// </summary>
    IList<ProfilePropertyView> GetConnectProperties();

    Task<List<DeviceStatusFlagHistoryView>> GetDeviceStatusFlagHistoriesAsync(
        ApplicationDbContext context,
        int deviceId);

    /// <summary>
    /// Synchronous and takes no context. One status is applied to all the given ids, and ruleId,
    /// userId and comment are all nullable.
    /// </summary>
    void SaveStatusFlagHistory(
        int[] deviceIds,
        DeviceStatus status,
        int? ruleId,
        int? userId,
        string? comment);

    /// <summary>
    /// Same shape as SaveStatusFlagHistory but carries a ComplianceStatus.
    /// </summary>
    void SaveComplianceHistory(
        int[] deviceIds,
        ComplianceStatus complianceStatus,
        int? ruleId,
        int? userId,
        string? comment);

    /// <summary>
    /// SearchOption is the System.IO enum, which selects either the top directory only or all
    /// subdirectories. The result is a single string.
    /// </summary>
    string LoadRendererDefinitionsFromDirectory(string xmlDirectory, string extension, SearchOption option);

    /// <summary>
    /// Takes an IEnumerable, unlike DeleteDevicesAsync, which takes an IList.
    /// </summary>
    Task HardDeleteDeviceAsync(ApplicationDbContext context, IEnumerable<int> deviceIds);

    /// <summary>
    /// Synchronous, and returns memberships for the given devices.
    /// </summary>
    ICollection<DeviceInDeviceGroup> GetDeviceInDeviceGroups(
        ApplicationDbContext context,
        IReadOnlyCollection<int> deviceIds);
}
