using Microsoft.EntityFrameworkCore;

using Quartz;

using SqExpress;
using SqExpress.DataAccess;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Functions.Known;
using SqExpress.Syntax.Select;

using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.HistoricalData;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Each call takes a context from the caller and queries through it, so results are tracked by that
/// caller's context and its lifetime decides how long they stay valid.
/// </summary>
public interface IDevicesDatabaseService
{
    /// <summary>
    /// Finds active devices based on batches.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="pageInfo">The field representing the current batching information.</param>
    /// <param name="includeGroups">Value representing wether groups should be included or not.</param>
    /// <returns>A list of active devices.</returns>
    IReadOnlyList<IDevice> FindActiveDevicesBatched(ApplicationDbContext context, BatchingPageInfo<IDevice> pageInfo, bool includeGroups = false);

    /// <summary>
    /// Find all active devices by group id and device type id.
    /// </summary>
    /// <returns>Devices from the given device group.</returns>
    IEnumerable<IDevice> FindActiveDevicesByGroupIdAndDeviceTypeId(ApplicationDbContext context, int groupId, int deviceTypeId);

    /// <summary>
    /// Find all active devices by groupId.
    /// </summary>
    /// <returns>All devices in the given group.</returns>
    IEnumerable<IDevice> FindActiveDevicesByGroupId(ApplicationDbContext context, int groupId);

    /// <summary>
    /// Find all active devices by device type id.
    /// </summary>
    /// <returns>All devices in the given deviceType.</returns>
    IEnumerable<IDevice> FindActiveDevicesByDeviceTypeId(ApplicationDbContext context, int deviceTypeId);

    /// <summary>
    /// Find all active devices by device type ids.
    /// </summary>
    /// <returns>All devices in the given deviceType.</returns>
    IEnumerable<IDevice> FindActiveDevicesByDeviceTypeIds(ApplicationDbContext context, ICollection<int> deviceTypeIds);

    /// <summary>
    /// Find an active device by id.
    /// </summary>
    /// <returns>The device with the given id.</returns>
    /// <exception cref="Exception">If Device was not found.</exception>
    IDevice FindActiveDeviceById(ApplicationDbContext context, int id);

    /// <summary>
    /// Find multiple by device ids.
    /// </summary>
    /// <returns>All devices in the given list that are NOT deleted(ignore).</returns>
    List<IDevice> FindActiveDevicesByIds(ApplicationDbContext context, int[] deviceIds);

    /// <summary>
    /// Returns active devices that match the given search string.
    /// </summary>
    /// <param name="context">the DB context to use.</param>
    /// <param name="searchString">The search string to search for.</param>
    /// <returns>The matching devices.</returns>
    IEnumerable<IDevice> QueryActiveDevicesByName(ApplicationDbContext context, string searchString);

    /// <summary>
    /// Returns a value indicating if any devices exist with the given device type ids.
    /// </summary>
    /// <param name="context">The db context to use.</param>
    /// <param name="deviceTypeIds">The device type ids.</param>
    /// <returns>Value indicating if any devices exist with the give device type ids.</returns>
    bool HasAnyDevicesForDeviceTypeIds(ApplicationDbContext context, IEnumerable<int> deviceTypeIds);

    /// <summary>
    /// Matches devices by the internal information the devices report rather than by database id,
    /// for callers that only know that information.
    /// </summary>
    IEnumerable<IDevice> FindMultipleByInternalDeviceInformation(ApplicationDbContext context, IEnumerable<InternalDeviceInfo> internalDeviceInfo);

    /// <summary>
    /// Returns a paginated list of unapproved devices.
    /// </summary>
    /// <param name="context">The DB context to use.</param>
    /// <param name="skip">The amount to skip.</param>
    /// <param name="take">The amount to take.</param>
    /// <param name="query">The query to search for.</param>
    /// <param name="sortProperty">The property that should be sorted by or null.</param>
    /// <param name="sortAsc">Whether or not to sort ascending or descending, when not null.</param>
    /// <returns>An await paginated list of unapproved devices.</returns>
    ValueTask<PaginatedItems<IDevice>> GetPaginatedUnapprovedDevices(ApplicationDbContext context, string? query, string? sortProperty, bool sortAsc, int skip, int take);

    /// <summary>
    /// Same paging, query and sort parameters as the unapproved variant, but lists deleted devices
    /// instead.
    /// </summary>
    ValueTask<PaginatedItems<IDevice>> GetPaginatedDeletedDevices(ApplicationDbContext context, string? query, string? sortProperty, bool sortAsc, int skip, int take);

    /// <summary>
    /// Finds a device by it's id.
    /// </summary>
    /// <param name="context">The DB context.</param>
    /// <param name="id">The device id, including unapporved and deleted devices.</param>
    /// <returns>The device.</returns>
    IDevice FindById(ApplicationDbContext context, int id);

    /// <summary>
    /// Finds multiple devices by their id. Ignores deleted devices.
    /// </summary>
    /// <param name="context">The DB context.</param>
    /// <param name="deviceIds">The device ids, excluding unapporved and deleted devices.</param>
    /// <returns>The devices.</returns>
    IReadOnlyList<IDevice> FindByIds(ApplicationDbContext context, IEnumerable<int> deviceIds);

    /// <summary>
    /// Fetches device's state properties in bulk.
    /// </summary>
    /// <param name="context">The database context to use.</param>
    /// <param name="queryView">The input query view.</param>
    /// <param name="skip">How many entires to skip.</param>
    /// <param name="take">How many entries to retrieve.</param>
    /// <param name="cancellationToken">Cancellation token to use.</param>
    /// <returns>The device states and total count.</returns>
    Task<(IEnumerable<CurrentDataModel> DeviceStates, long TotalCount)> GetStateOfDevicesAsync(ApplicationDbContext context, HistoricalDataQueryView queryView, int? skip, int? take, CancellationToken cancellationToken = default);

    /// <summary>
    /// The result is keyed by device id, and each value lists the names of the groups that device
    /// belongs to.
    /// </summary>
    Task<IReadOnlyDictionary<int, List<string>>> GetDeviceGroupNamesAsync(ApplicationDbContext context, IReadOnlyCollection<int> deviceIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Try to hard delete a rejected or deleted device from database.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="deviceIds">Device ids.</param>
    /// <returns>DeleteRejectedDevicesResultDto object.</returns>
    Task<DeleteRejectedDevicesResultDto> TryHardDeleteDeviceAsync(ApplicationDbContext context, params int[] deviceIds);

    /// <summary>
    /// Get all DeviceTypesIds by given devicesIds.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="deviceIds">GivenDevicesIds.</param>
    /// <returns>IEnumerables of device type id.</returns>
    IEnumerable<int> GetActiveDeviceTypeIdsByDeviceIds(ApplicationDbContext context, IEnumerable<int> deviceIds);

    /// <summary>
    /// Gets the total number of rejected or unapproved devices
    /// Added UIWVGFNPRV-4838.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="isUnApprovedDevice">flag, true:unapproved device, false:deleted device.</param>
    /// <returns>Total number.</returns>
    int GetTotalCountForNewAndRejectedDevices(ApplicationDbContext context, bool isUnApprovedDevice);

    /// <summary>
    /// Buckets the values of one state property into time intervals counted back from the given
    /// now, returning at most take groups with a count per interval id.
    /// </summary>
    Task<List<(int GroupIntervalId, int Count)>> GetStatePropertyGroupByDateDiffAsync(ApplicationDbContext context, string propertyId, DateAddDatePart timeInterval, DateTimeOffset now, int take, DeviceListFilter deviceFilter, CancellationToken cancellationToken = default);
    /// <summary>
    /// Counts the devices per distinct value of one state property, returning at most take groups.
    /// </summary>
    Task<List<(string GroupKey, int Count)>> GetStatePropertyGroupByCountAsync(ApplicationDbContext context, string propertyId, DeviceListFilter deviceFilter, int take, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a histogram of take buckets of width step starting at start; with start 0, step 10
    /// and take 3 the buckets are 0 to 10, 10 to 20 and 20 to 30.
    /// </summary>
    Task<List<int>> GetDoubleStatePropertyDistributionAsync(ApplicationDbContext context, string propertyId, DeviceListFilter deviceFilter, int take, double start, double step, CancellationToken cancellationToken = default);
    /// <summary>
    /// Decimal counterpart of the double distribution, using the same start, step and take layout.
    /// </summary>
    Task<List<int>> GetDecimalStatePropertyDistributionAsync(ApplicationDbContext context, string propertyId, DeviceListFilter deviceFilter, int take, decimal start, decimal step, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns min and max of the property for the filtered devices, with the count of distinct
    /// values and the count of values.
    /// </summary>
    Task<(decimal minValue, decimal maxValue, int distinctCount, int count)> GetDecimalStatePropertyStatAsync(ApplicationDbContext context, string propertyId, DeviceListFilter deviceFilter, CancellationToken cancellationToken = default);
    /// <summary>
    /// Double counterpart of the decimal statistics, with the same distinct count and count.
    /// </summary>
    Task<(double minValue, double maxValue, int distinctCount, int count)> GetDoubleStatePropertyStatAsync(ApplicationDbContext context, string propertyId, DeviceListFilter deviceFilter, CancellationToken cancellationToken = default);
    /// <summary>
    /// The caller picks the grouping column and an extra filter from the primary tables;
    /// includeNull decides whether missing values form a group of their own.
    /// </summary>
    Task<List<(string GroupKey, int Count)>> GetCountByPropertyAsync(ApplicationDbContext context, Func<DeviceDataQueryBuilder.PrimaryTables, TableColumn> groupByColumnProvider, Func<DeviceDataQueryBuilder.PrimaryTables, ExprBoolean> queryPredicate, bool includeNull, int take, DeviceListFilter deviceFilter, CancellationToken cancellationToken = default);
    /// <summary>
    /// Same interval grouping as the state property variant, but over a date column chosen by the
    /// caller.
    /// </summary>
    Task<List<(int GroupIntervalId, int Count)>> GetCountByDateTimePropertyAsync(ApplicationDbContext context, Func<DeviceDataQueryBuilder.PrimaryTables, TableColumn> groupByColumnProvider, DateAddDatePart timeInterval, DateTimeOffset now, int take, DeviceListFilter deviceFilter, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns only the devices and the total count; the async overload with a parsed filter also
    /// returns the device type ids.
    /// </summary>
    ValueTask<(List<IDevice> Devices, int TotalCount)> GetPaginatedDevicesFromRawSqlData(ApplicationDbContext context, bool approved,
        bool? includeDeleted, string? searchQuery, int[] groupIds, bool includeSubGroups, int[] deviceTypeIds,
        string? sortByField, bool sortAsc, int skip, int? take, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets devices from the raw SQL data based on the specified filters.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="approved">Filters by approved status.</param>
    /// <param name="includeDeleted">If true, devices include those that have been deleted.</param>
    /// <param name="searchQuery">The filter search bar query.</param>
    /// <param name="groupIds">The group ids to filter by.</param>
    /// <param name="includeSubGroups">If true, includes devices from subgroups.</param>
    /// <param name="deviceTypeIds">The device type ids to filter by.</param>
    /// <param name="sortByField">If non-null, sorts by the specified field.</param>
    /// <param name="sortAsc">If sortByField is not null, sorts in ascending order if true.</param>
    /// <param name="skip">The amount to skip.</param>
    /// <param name="take">If not null, take no more than the specified amount.</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>The devices, their total count and their device type ids.</returns>
    Task<DeviceRangeWithTypes> GetPaginatedDevicesFromRawSqlDataAsync(ApplicationDbContext context, bool approved,
        bool? includeDeleted, FilterExBoolBase? searchQuery, int[] groupIds, bool includeSubGroups, int[] deviceTypeIds,
        string? sortByField, bool sortAsc, int skip, int? take, CancellationToken cancellationToken = default);

    /// <summary>
    /// Streams every matching device with no skip or take, so callers should enumerate it once
    /// under the given token.
    /// </summary>
    IAsyncEnumerable<IDevice> GetDevicesStreamFromRawSqlData(ApplicationDbContext context, bool approved,
        bool? includeDeleted, FilterExBoolBase? searchQuery, IReadOnlyList<int> groupIds, bool includeSubGroups, IReadOnlyList<int> deviceTypeIds,
        string? sortByField, bool sortAsc, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike FindById, this looks only at approved devices.
    /// </summary>
    IDevice FindApprovedDeviceById(ApplicationDbContext context, int id);

    /// <summary>
    /// Returns the group membership rows for the given devices.
    /// </summary>
    ICollection<DeviceInDeviceGroup> GetDeviceInDeviceGroups(ApplicationDbContext context, IReadOnlyCollection<int> deviceIds);

    /// <summary>
    /// Count is returned next to the devices, so it can hold more than the list when take limits
    /// the result.
    /// </summary>
    Task<(int Count, List<IDevice> Devices)> FetchDevicesByStoredPropertyIds(ApplicationDbContext context, List<string> propertyIds, int? take);

    /// <summary>
    /// Pages compliance information according to the given query view.
    /// </summary>
    Task<PaginatedItems<ComplianceInfoResultView>> GetDeviceComplianceInfoAsync(ApplicationDbContext context, ComplianceInfoQueryView query);

    /// <summary>
    /// DeviceTypeIds lists the type ids of the matched devices next to the page and its total
    /// count.
    /// </summary>
    public record DeviceRangeWithTypes(List<IDevice> DeviceRange, int TotalCount, List<int> DeviceTypeIds);
}
