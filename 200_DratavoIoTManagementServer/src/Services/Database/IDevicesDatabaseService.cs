using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.DataStructures.HistoricalData;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Cache;
using Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Every member takes the ApplicationDbContext from its caller instead of opening its own, so
    /// each query runs in whatever context and unit of work the caller is using. Return types
    /// differ between members. The IReadOnlyList and List results arrive already built. A plain
    /// IEnumerable result may instead be evaluated only when it is enumerated. If that happens,
    /// enumerating it after the caller's context is disposed, or more than once, can fail or repeat
    /// the query. Several members are synchronous and block the calling thread for the round trip,
    /// while the Task and ValueTask members do not. The "Active" members are separate from FindById
    /// and FindByIds, which carry no such qualifier in their names. Choosing between the two
    /// families decides whether unapproved or deleted devices can appear in the result.
    /// </summary>
    public interface IDevicesDatabaseService
    {
        /// <summary>
        /// Returns one batch of active devices as described by pageInfo, which is typed on IDevice.
        /// Callers walk a large set of devices a batch at a time this way rather than loading all
        /// of them at once. The result is read-only, so callers cannot add to or remove from the
        /// batch they receive. Group data comes back only when includeGroups is true. It defaults
        /// to false, so a caller that reads device groups from the result must pass true
        /// explicitly, or the batch should not be expected to contain them.
        /// </summary>
        IReadOnlyList<IDevice> FindActiveDevicesBatched(ApplicationDbContext context, BatchingPageInfo<IDevice> pageInfo, bool includeGroups = false);

        /// <summary>
        /// Both filters apply together, so a device must be in the given group and also be of the
        /// given device type to be returned. The result is an IEnumerable. Enumerate it while the
        /// context is still alive, or copy it into a list before keeping it.
        /// </summary>
        IEnumerable<IDevice> FindActiveDevicesByGroupIdAndDeviceTypeId(ApplicationDbContext context, int groupId, int deviceTypeId);

        /// <summary>
        /// Filters active devices on the one group id only, with no device type restriction. The
        /// result is an IEnumerable, so the same rule about enumerating it while the context is
        /// alive applies here.
        /// </summary>
        IEnumerable<IDevice> FindActiveDevicesByGroupId(ApplicationDbContext context, int groupId);

        /// <summary>
        /// Single-type form of the query. Use FindActiveDevicesByDeviceTypeIds when several type
        /// ids have to be matched in one call rather than calling this once per type.
        /// </summary>
        IEnumerable<IDevice> FindActiveDevicesByDeviceTypeId(ApplicationDbContext context, int deviceTypeId);

        /// <summary>
        /// Takes an ICollection, so the set of type ids is already built and has a known count
        /// before the call. The signature does not say what an empty collection returns, and it
        /// does not say whether duplicate ids change the result.
        /// </summary>
        IEnumerable<IDevice> FindActiveDevicesByDeviceTypeIds(ApplicationDbContext context, ICollection<int> deviceTypeIds);

        /// <summary>
        /// The signature gives no way to tell a missing device from a found one other than the
        /// returned reference. It also does not state whether a null or an exception is what the
        /// caller gets when no active device has this id.
        /// </summary>
        IDevice FindActiveDeviceById(ApplicationDbContext context, int id);

        /// <summary>
        /// The ids come in as an array and the devices go out as a List. The list is already built
        /// and belongs to the caller, who can keep or change it without touching the database
        /// again. The signature does not tie the order of the list to the order of deviceIds. It
        /// also does not promise one entry per requested id.
        /// </summary>
        List<IDevice> FindActiveDevicesByIds(ApplicationDbContext context, int[] deviceIds);

        /// <summary>
        /// Matches active devices by name against searchString. The signature does not specify how
        /// matching works: exact or partial, and with or without case sensitivity. The result is an
        /// IEnumerable, so enumerate it before the context goes away.
        /// </summary>
        IEnumerable<IDevice> QueryActiveDevicesByName(ApplicationDbContext context, string searchString);

        /// <summary>
        /// Determines whether has any devices for Device Type Ids.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="deviceTypeIds">The device type ids.</param>
        /// <returns>True if there are any devices for Device Type ids.</returns>
        bool HasAnyDevicesForDeviceTypeIds(ApplicationDbContext context, IEnumerable<int> deviceTypeIds);

        /// <summary>
        /// Find multiple by internal device information.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="internalDeviceInfo">The enumerable internal device information.</param>
        /// <returns>A set of active devices matching the id and unique identifier.</returns>
        IEnumerable<IDevice> FindMultipleByInternalDeviceInformation(ApplicationDbContext context, IEnumerable<InternalDeviceInfo> internalDeviceInfo);


        /// <summary>
        /// Gets paginated unapproved devices.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="query">The query.</param>
        /// <param name="sortProperty">The sort property.</param>
        /// <param name="sortAsc">if set to <c>true</c> [sort ASC].</param>
        /// <param name="skip">The skip.</param>
        /// <param name="take">The take.</param>
        /// <returns>
        /// List of unapproved devices
        /// </returns>
        ValueTask<PaginatedItems<IDevice>> GetPaginatedUnapprovedDevices(ApplicationDbContext context, string query, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Gets paginated deleted devices.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="query">The query.</param>
        /// <param name="sortProperty">The sort property.</param>
        /// <param name="sortAsc">if set to <c>true</c> [sort ASC].</param>
        /// <param name="skip">The skip.</param>
        /// <param name="take">The take.</param>
        /// <returns>
        /// List of deleted devices
        /// </returns>
        ValueTask<PaginatedItems<IDevice>> GetPaginatedDeletedDevices(ApplicationDbContext context, string query, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Find By Id
        /// </summary>
        /// <param name="context">Management Server Database Context</param>
        /// <param name="id">Id to look for a Device</param>
        /// <returns>Device matching the Id provided</returns>
        IDevice FindById(ApplicationDbContext context, int id);

        /// <summary>
        /// Find By Ids
        /// </summary>
        /// <param name="context">Management Server Database Context</param>
        /// <param name="deviceIds">Ids to look for Devices</param>
        /// <returns>Devices matching the Ids provided</returns>
        IReadOnlyList<IDevice> FindByIds(ApplicationDbContext context, IEnumerable<int> deviceIds);

        /// <summary>
        /// Gets CurrentData of device property based on query view information.
        /// </summary>
        /// <param name="context">Management Server Database Context</param>
        /// <param name="queryView">Parameters to filter result</param>
        /// <param name="skip">The number of device that need to skip.</param>
        /// <param name="take">The number of device that need to take.</param>
        /// <param name="cancellationToken">A cancellation token used to cancel the async operation.</param>
        /// <returns>Current data of last transaction</returns>
        Task<(IEnumerable<CurrentDataModel> Result, long TotalCount)> GetStateOfDevicesAsync(ApplicationDbContext context, HistoricalDataQueryView queryView, int? skip, int? take, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves all device group names for the specified device ids
        /// by joining devices, device_in_device_group, and device_group tables.
        /// </summary>
        /// <param name="context">Management Server Database Context</param>
        /// <param name="deviceIds">The device ids to resolve group names for</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        /// <returns>Orderer list of names per device id</returns>
        Task<IReadOnlyDictionary<int, List<string>>> GetDeviceGroupNamesAsync(ApplicationDbContext context, IReadOnlyCollection<int> deviceIds, CancellationToken cancellationToken = default);

        /// <summary>
        /// Try to hard delete a rejected devices.
        /// </summary>
        /// <param name="context">Management Server Database Context</param>
        /// <param name="deviceIds">Ids to be rejected</param>
        /// <returns>Device type Ids of rejected devices and Ids that failed to remove from pending queue.</returns>
        Task<DeleteRejectedDevicesResultDto> TryHardDeleteDeviceAsync(ApplicationDbContext context, params int[] deviceIds);

        /// <summary>
        /// Get device type Ids of devices based on their device Ids.
        /// </summary>
        /// <param name="context">Management Server Database context.</param>
        /// <param name="deviceIds">Device Ids.</param>
        /// <returns>Device type's Ids.</returns>
        IEnumerable<int> GetActiveDeviceTypeIdsByDeviceIds(ApplicationDbContext context, IEnumerable<int> deviceIds);

        /// <summary>
        /// Gets count of the total device for unapproved and rejected devices.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="isUnApprovedDevice">if set to <c>true</c> [is un approved device].</param>
        /// <returns>Total count.</returns>
        int GetTotalCountForNewAndRejectedDevices(ApplicationDbContext context, bool isUnApprovedDevice);

        /// <summary>
        /// Counts devices grouped by date difference from current state property.
        /// </summary>
        /// <param name="context">Management Server Database Context.</param>
        /// <param name="propertyId">Property id.</param>
        /// <param name="timeInterval">The interval to calculate device grouping.</param>
        /// <param name="now">Current time. Used for testing.</param>
        /// <param name="take">Returns 'OtherCount' if max limit is reached.</param>
        /// <param name="deviceFilter">Filter devices.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>A list of in which tuple contains the date difference from top row and grouping device count.</returns>
        Task<List<(int DateDiff, int Count)>> GetStatePropertyGroupByDateDiffAsync(
            ApplicationDbContext context,
            string propertyId,
            SqExpress.Syntax.Functions.Known.DateAddDatePart timeInterval,
            DateTimeOffset now,
            int take,
            DeviceListFilter deviceFilter,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the number of devices with each distinct value of a state property
        /// if the count exceeds max distinct group count, then count from 11th onwards will be counted as 'Others'.
        /// Devices with a null state value will be counted as a separate 'Null' group.
        /// </summary>
        /// <param name="context">Management Server Database Context.</param>
        /// <param name="propertyId">Property id.</param>
        /// <param name="deviceFilter">Filter devices.</param>
        /// <param name="take">Max distinct group count that will be returned.</param>
        /// <param name="cancellationToken">Propagate notification that operations should be canceled.</param>
        /// <returns>A list of string value group and its total count. Integer values are converted to string.</returns>
        Task<List<(string Value, int Count)>> GetStatePropertyGroupByCountAsync(
            ApplicationDbContext context,
            string propertyId,
            DeviceListFilter deviceFilter,
            int take,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Calculates the distribution curve (similar to normal distribution curve) peaks of a state property that has double/float type.
        /// </summary>
        /// <param name="context">Management Server Database Context.</param>
        /// <param name="propertyId">Property id.</param>
        /// <param name="deviceFilter">Filter devices.</param>
        /// <param name="take">Toggle histogram to match this number (Height will be counts histogram bars).</param>
        /// <param name="start">The lower bound of values to toggle histogram.</param>
        /// <param name="step">Each toggle will have give length. For example: 15 toggles from 1 to 15 then step will be 1.</param>
        /// <param name="cancellationToken">Propagate notification that operations should be canceled.</param>
        /// <returns>A list of count where index as value and count as data.</returns>
        Task<List<int>> GetNumericStatePropertyDistributionAsync(
               ApplicationDbContext context,
               string propertyId,
               DeviceListFilter deviceFilter,
               int take,
               double start,
               double step,
               CancellationToken cancellationToken = default);

        /// <summary>
        /// Calculates the distribution curve (similar to normal distribution curve) peaks of a state property that has integer type.
        /// </summary>
        /// <param name="context">Management Server Database Context.</param>
        /// <param name="propertyId">Property id.</param>
        /// <param name="deviceFilter">Filter devices.</param>
        /// <param name="take">Toggle histogram to match this number (Height will be counts histogram bars).</param>
        /// <param name="start">The lower bound of values to toggle histogram.</param>
        /// <param name="step">Each toggle will have give length. For example: 15 toggles from 1 to 15 then step will be 1.</param>
        /// <param name="cancellationToken">Propagate notification that operations should be canceled.</param>
        /// <returns>A list of count where index as value and count as data.</returns>
        Task<List<int>> GetNumericStatePropertyDistributionAsync(
               ApplicationDbContext context,
               string propertyId,
               DeviceListFilter deviceFilter,
               int take,
               int start,
               int step,
               CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the max and min value for a numeric state property and uses a moving average to them to determine the portion that falls in zScore.
        /// </summary>
        /// <param name="context">Management Server Database Context.</param>
        /// <param name="propertyId">Property Id.</param>
        /// <param name="deviceFilter">Filter devices.</param>
        /// <param name="cancellationToken">Propagate notification that operations should be canceled.</param>
        /// <returns>Minimum, Maximum, Range (start of zScore) and Step (After how much width there will be change of color). Minimum will not be less than then 0.</returns>
        Task<(int Minimum, int Maximum, int Range, int Step)> GetIntStatePropertyStatAsync(
               ApplicationDbContext context,
               string propertyId,
               DeviceListFilter deviceFilter,
               CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the max and min value for a numeric state property and uses a moving average to them to determine the portion that falls in zScore.
        /// </summary>
        /// <param name="context">Management Server Database Context.</param>
        /// <param name="propertyId">Property Id.</param>
        /// <param name="deviceFilter">Filter devices.</param>
        /// <param name="cancellationToken">Propagate notification that operations should be canceled.</param>
        /// <returns>Minimum, Maximum, Range (start of zScore) and Step (After how much width there will be change of color).</returns>
        Task<(double Minimum, double Maximum, int Range, int Step)> GetDoubleStatePropertyStatAsync(
               ApplicationDbContext context,
               string propertyId,
               DeviceListFilter deviceFilter,
               CancellationToken cancellationToken = default);

        /// <summary>
        /// Counts device grouped by a database column.
        /// </summary>
        /// <param name="context">Management Server Database Context.</param>
        /// <param name="groupByColumnProvider">The group by column.</param>
        /// <param name="extraFilter">Additional filter (By default device must have at least one transaction).</param>
        /// <param name="includeNull">If true, null group column will be counted; otherwise, it will exclude.</param>
        /// <param name="take">Max row limit.</param>
        /// <param name="deviceFilter">Filter devices.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>A list of value that GroupByColumn represents and the count.</returns>
        Task<List<(string Value, int Count)>> GetCountByPropertyAsync(
               ApplicationDbContext context,
               Func<DeviceDataQueryBuilder.PrimaryTables, SqExpress.TableColumn> groupByColumnProvider,
               Func<DeviceDataQueryBuilder.PrimaryTables, SqExpress.Syntax.Boolean.ExprBoolean> extraFilter,
               bool includeNull,
               int take,
               DeviceListFilter deviceFilter,
               CancellationToken cancellationToken = default);

        /// <summary>
        /// Counts device grouped by a (Date/Time) database column with difference of 'now'.
        /// </summary>
        /// <param name="context">Management Server Database Context.</param>
        /// <param name="groupByColumnProvider">The group by column.</param>
        /// <param name="timeInterval">The interval to calculate device grouping.</param>
        /// <param name="now">Current time. Used for testing.</param>
        /// <param name="take">Max row limit.</param>
        /// <param name="deviceFilter">Filter devices.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>A list of value that GroupByColumn represents and the count.</returns>
        Task<List<(int DateDiff, int Count)>> GetCountByDateTimePropertyAsync(
            ApplicationDbContext context,
            Func<DeviceDataQueryBuilder.PrimaryTables, SqExpress.TableColumn> groupByColumnProvider,
            SqExpress.Syntax.Functions.Known.DateAddDatePart timeInterval,
            DateTimeOffset now,
            int take,
            DeviceListFilter deviceFilter,
            CancellationToken cancellationToken = default);

        /// <summary>
        ///     Gets the devices from raw SQL data.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="approved">if set to <c>true</c> approved.</param>
        /// <param name="includeDeleted">Whether to include deleted devices.</param>
        /// <param name="searchQuery">The search query.</param>
        /// <param name="groupIds">The group ids.</param>
        /// <param name="includeSubGroups">Whether to include sub-groups of the specified groups.</param>
        /// <param name="deviceTypeIds">The device type ids.</param>
        /// <param name="sortByField">The sort by field.</param>
        /// <param name="sortAsc">if set to <c>true</c> [sort ASC].</param>
        /// <param name="skip">Devices to skip.</param>
        /// <param name="take">Devices to return.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A tuple containing the filtered devices and the total count of devices matching the provided query parameters.</returns>
        ValueTask<(List<IDevice> DeviceRange, int TotalCount)> GetPaginatedDevicesFromRawSqlData(
            ApplicationDbContext context, bool approved, bool? includeDeleted, string searchQuery, int[] groupIds, bool includeSubGroups, int[] deviceTypeIds, string? sortByField, bool sortAsc, int skip, int? take, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Gets the devices from raw SQL data.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="approved">if set to <c>true</c> approved.</param>
        /// <param name="includeDeleted">Whether to include deleted devices.</param>
        /// <param name="searchQuery">The search query.</param>
        /// <param name="groupIds">The group ids.</param>
        /// <param name="includeSubGroups">Whether to include sub-groups of the specified groups.</param>
        /// <param name="deviceTypeIds">The device type ids.</param>
        /// <param name="sortByField">The sort by field.</param>
        /// <param name="sortAsc">if set to <c>true</c> [sort ASC].</param>
        /// <param name="skip">Devices to skip.</param>
        /// <param name="take">Devices to return.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The filtered devices, the total count of devices matching the provided query parameters and the device type ids.</returns>
        Task<DeviceRangeWithTypes> GetPaginatedDevicesFromRawSqlDataAsync(
            ApplicationDbContext context, bool approved, bool? includeDeleted, FilterExBoolBase searchQuery, int[] groupIds, bool includeSubGroups, int[] deviceTypeIds, string? sortByField, bool sortAsc, int skip, int? take, CancellationToken cancellationToken = default);

        /// <summary>
        /// Find Approved Device By Id.
        /// </summary>
        /// <param name="context">Management Server Database Context.</param>
        /// <param name="id">Device Id.</param>
        /// <returns>Approved device.</returns>
        IDevice FindApprovedDeviceById(ApplicationDbContext context, int id);

        /// <summary>
        /// Get device in device group for a list device Ids.
        /// </summary>
        /// <param name="context">Management server database context.</param>
        /// <param name="deviceIds">Device Id list.</param>
        /// <returns>Device in device group records.</returns>
        ICollection<DeviceInDeviceGroup> GetDeviceInDeviceGroups(ApplicationDbContext context, IReadOnlyCollection<int> deviceIds);

        /// <summary>
        /// Fetches devices by stored property ids.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="propertyIds">The property ids.</param>
        /// <returns>
        /// Number of devices and Devices.
        /// </returns>
        Task<(int DeviceCount, List<IDevice> Devices)> FetchDevicesByStoredPropertyIds(ApplicationDbContext context, List<string> propertyIds, int? take);

        /// <summary>
        /// A page of devices with the total count and the device type ids.
        /// </summary>
        /// <param name="DeviceRange">The devices of the page.</param>
        /// <param name="TotalCount">The total count of matching devices.</param>
        /// <param name="DeviceTypeIds">The device type ids.</param>
        public record DeviceRangeWithTypes(List<IDevice> DeviceRange, int TotalCount, List<int> DeviceTypeIds);
    }
}
