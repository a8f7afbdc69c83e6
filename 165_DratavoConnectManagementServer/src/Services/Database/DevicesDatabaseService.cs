/*
 * Implements device lookups on the EF context: finds by id, group, type, name or internal
 * identifiers, batched paging, unapproved and deleted listings, and a current-state view for
 * historical data. Most queries are built as IQueryable and passed through
 * UserRolesFilteringHelper, so results are limited to what the current user may see; a few methods
 * check an id's permission first instead. Cached state and device ids come from CacheManager, and
 * type metadata comes from DeviceTypesInMemoryService. Hard deletion removes group memberships in
 * the database, then hands the devices to the cache and waits for it to sync.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using ExtensionMethods;
using Microsoft.EntityFrameworkCore;
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.QueryBuilders.Select;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Select;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.HistoricalData;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.SemanticEngine.Parser;
using Array = System.Array;
using Device = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.Device;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    public partial class DevicesDatabaseService : IDevicesDatabaseService
    {
        /// <summary>
        /// The injected services are shared by both halves of this partial class, including the raw
        /// SQL query methods.
        /// </summary>
        public DevicesDatabaseService(IDeviceTypesInMemoryService deviceTypesInMemoryService,
            ICacheManager cacheManager,
            IUserRolesFilteringHelper userRolesFilteringHelper,
            IDevicePropertyTypeResolver devicePropertyTypeResolver)
        {
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            CacheManager = cacheManager;
            UserRolesFilteringHelper = userRolesFilteringHelper;
            DevicePropertyTypeResolver = devicePropertyTypeResolver;
        }

        /// <summary>
        /// The logger is tagged with the declaring type, found by reflection from the running
        /// method.
        /// </summary>
        private static readonly Serilog.ILogger Log =
            Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
        private ICacheManager CacheManager { get; }
        private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }
        private IDevicePropertyTypeResolver DevicePropertyTypeResolver { get; }

        /// <summary>
        /// Key-set paging over approved, non-deleted devices ordered by Id. A defined FromKey
        /// starts the page at that device's id inclusive. PageSize rows are taken before the
        /// permission filter, so a page can contain fewer allowed devices than PageSize.
        /// </summary>
        public IReadOnlyList<IDevice> FindActiveDevicesBatched(
            ApplicationDbContext context,
            BatchingPageInfo<IDevice> pageInfo,
            bool includeGroups = false)
        {
            IQueryable<Device> devicesQuery = context.Devices;

            if (includeGroups)
            {
                // Membership rows are loaded only on request, to avoid the extra join otherwise.
                devicesQuery = devicesQuery.Include(d => d.DeviceInDeviceGroups);
            }

            devicesQuery = devicesQuery.OrderBy(x => x.Id)
                .Where(x => x.Approved && !x.Deleted);

            if (pageInfo.IsFromKeyDefined)
            {
                devicesQuery = devicesQuery.Where(x => x.Id >= pageInfo.FromKey.Id);
            }

            var devicesPaged = devicesQuery.Take(pageInfo.PageSize);

            return UserRolesFilteringHelper.FilterDevicesAllowedForUser(context, devicesPaged);
        }

        /// <summary>
        /// Returns approved, non-deleted devices reached through the membership rows of one group
        /// whose device has the given type.
        /// </summary>
        public IEnumerable<IDevice> FindActiveDevicesByGroupIdAndDeviceTypeId(ApplicationDbContext context,
            int groupId, int deviceTypeId)
        {
            IQueryable<DeviceInDeviceGroup> devicesInDeviceGroups = context.DeviceInDeviceGroups
                .Where(c => c.DeviceGroupId == groupId && c.Device.DeviceTypeId == deviceTypeId &&
                            c.Device.Approved && !c.Device.Deleted);

            var devices = UserRolesFilteringHelper.FilterDevicesAllowedForUser(context,
                devicesInDeviceGroups.Select(x => x.Device));

            return devices.ToList();
        }

        /// <summary>
        /// Matches names as a case-insensitive substring by upper-casing both the name and the
        /// search string.
        /// </summary>
        public IEnumerable<IDevice> QueryActiveDevicesByName(ApplicationDbContext context,
            string searchString)
        {
            IQueryable<Device> devices = context.Devices
                .Where(x => x.Approved && !x.Deleted && x.Name.ToUpper().Contains(searchString.ToUpper()));

            return UserRolesFilteringHelper.FilterDevicesAllowedForUser(context, devices);
        }

        /// <summary>
        /// Checks the group against the user's allowed groups instead of filtering each device; a
        /// group that is not allowed yields an empty list.
        /// </summary>
        public IEnumerable<IDevice> FindActiveDevicesByGroupId(ApplicationDbContext context,
            int groupId)
        {
            if (UserRolesFilteringHelper.CheckGroupIdIsAllowed(context,
                    groupId))
            {
                return context.DeviceInDeviceGroups
                    .Where(c => c.DeviceGroupId == groupId && c.Device.Approved &&
                                !c.Device.Deleted)
                    .Select(x => x.Device)
                    .ToList();
            }

            return new List<IDevice>();
        }

        public IEnumerable<IDevice> FindActiveDevicesByDeviceTypeId(ApplicationDbContext context,
            int deviceTypeId)
        {
            IQueryable<Device> devices = context.Devices
                .Where(c => c.DeviceTypeId == deviceTypeId && c.Approved && !c.Deleted);

            return UserRolesFilteringHelper.FilterDevicesAllowedForUser(context, devices);
        }

        public IEnumerable<IDevice> FindActiveDevicesByDeviceTypeIds(ApplicationDbContext context,
            ICollection<int> deviceTypeIds)
        {
            IQueryable<Device> devices = context.Devices
                .Where(c => deviceTypeIds.Contains(c.DeviceTypeId.Value) && c.Approved && !c.Deleted);

            return UserRolesFilteringHelper.FilterDevicesAllowedForUser(context, devices);
        }

        /// <summary>
        /// Devices in any approval or deletion state count here; devices without a type are
        /// excluded before the Contains.
        /// </summary>
        public bool HasAnyDevicesForDeviceTypeIds(ApplicationDbContext context, IEnumerable<int> deviceTypeIds)
        {
            var devices = context.Devices
                .Where(c => c.DeviceTypeId != null && deviceTypeIds.Contains(c.DeviceTypeId.Value));

            var filteredDevices = UserRolesFilteringHelper.FilterDevicesAllowedForUser(context, devices);

            return filteredDevices.Any();
        }

        /// <summary>
        /// Returns null when the id is not allowed for the user, or when the device is missing,
        /// unapproved or deleted.
        /// </summary>
        public IDevice FindActiveDeviceById(ApplicationDbContext context, int id)
        {
            if (UserRolesFilteringHelper.CheckDeviceIdIsAllowed(context, id))
            {
                return context.Devices
                    .FirstOrDefault(x => x.Id == id && x.Approved && !x.Deleted);
            }

            return null;
        }

        public List<IDevice> FindActiveDevicesByIds(ApplicationDbContext context, int[] deviceIds)
        {
            IQueryable<Device> devices = context.Devices
                .Where(d => d.Approved && !d.Deleted && deviceIds.AsEnumerable().Contains(d.Id));

            var test = UserRolesFilteringHelper.FilterDevicesAllowedForUser(context, devices);

            return test;
        }

        /// <summary>
        /// Unlike FindActiveDeviceById, there is no approval or deletion check.
        /// </summary>
        public IDevice FindById(ApplicationDbContext context, int id)
        {
            if (UserRolesFilteringHelper.CheckDeviceIdIsAllowed(context, id))
            {
                return context.Devices
                    .FirstOrDefault(x => x.Id == id);
            }

            return null;
        }

        /// <summary>
        /// Requires approval only; a deleted but approved device is still returned.
        /// </summary>
        public IDevice FindApprovedDeviceById(ApplicationDbContext context, int id)
        {
            if (UserRolesFilteringHelper.CheckDeviceIdIsAllowed(context, id))
            {
                return context.Devices
                    .FirstOrDefault(x => x.Id == id && x.Approved);
            }

            return null;
        }

        /// <summary>
        /// Splits the ids into batches so each IN list stays bounded, filters each batch by
        /// permission and concatenates the results. Ids with no allowed device are dropped.
        /// </summary>
        public IReadOnlyList<IDevice> FindByIds(ApplicationDbContext context, IEnumerable<int> deviceIds)
        {
            var allDevices = new List<IDevice>();
            var batches = BatchingHelper.SliceBatches(deviceIds.ToList());

            foreach (var batch in batches)
            {
                var devices = context.Devices.Where(d => batch.Contains(d.Id));
                var allowedDevices = UserRolesFilteringHelper.FilterDevicesAllowedForUser(context, devices);
                allDevices.AddRange(allowedDevices);
            }

            return allDevices;
        }

        /// <summary>
        /// Matches each requested internal identity to at most one device. The database query is
        /// narrowed by device type, protocol instance address or protocol adapter id only when
        /// every request supplies that value. Each request is then matched in memory against its
        /// non-null fields. A matched device is removed so later requests cannot take it, and
        /// permission filtering comes last.
        /// </summary>
        public IEnumerable<IDevice> FindMultipleByInternalDeviceInformation(ApplicationDbContext context,
            IEnumerable<InternalDeviceInfo> internalDeviceInfo)
        {
            var devices = new List<IDevice>();

            var internalDeviceInfoList = internalDeviceInfo?.ToList();

            if (internalDeviceInfoList == null || internalDeviceInfoList.Count == 0)
            {
                return devices;
            }

            IQueryable<Device> deviceQuery = context.Devices;

            var deviceTypeInternalIds = internalDeviceInfoList
                .Select(x => x.InternalDeviceTypeId);
            var deviceTypeInternalIdSet = deviceTypeInternalIds
                .Where(x => !string.IsNullOrEmpty(x))
                .ToHashSet();
            var deviceTypes = DeviceTypesInMemoryService.FindByInternalIds(deviceTypeInternalIdSet);

            // A single request without a type internal id turns off the type filter for all, since
            // that request's predicate accepts any type.
            if (!deviceTypeInternalIds.Contains(null))
            {
                var deviceTypeIds = deviceTypes.Select(x => x.Id).ToList();
                deviceQuery = deviceQuery.Where(x => deviceTypeIds.Contains(x.DeviceTypeId.Value));
            }

            var protocolInstanceAddressSet = internalDeviceInfoList
                .Select(x => x.ProtocolInstanceAddress).ToHashSet();
            if (!protocolInstanceAddressSet.Contains(null))
            {
                deviceQuery = deviceQuery.Where(x => protocolInstanceAddressSet.Contains(x.ProtocolInstance.Address));
            }

            var protocolAdapterIndernalIdSet = internalDeviceInfoList
                .Select(x => x.InternalProtocolAdapterId).ToHashSet();
            if (!protocolAdapterIndernalIdSet.Contains(null))
            {
                deviceQuery = deviceQuery.Where(x => protocolAdapterIndernalIdSet.Contains(x.ProtocolAdapter.InternalId));
            }

            // Materializes the candidates into a set so that matched devices can be removed.
            var filteredDevices = deviceQuery.ToHashSet();

            if (filteredDevices.Count == 0)
            {
                return devices;
            }

            foreach (var requested in internalDeviceInfoList)
            {
                Expression<Func<Device, bool>> internalIdExpression = c => c.InternalId == requested.InternalDeviceId;
                Expression<Func<Device, bool>> deviceTypeExpression = device =>
                    deviceTypes.Any(x => x.Id == device.DeviceTypeId && x.InternalId == requested.InternalDeviceTypeId);
                // Each optional clause is passed along with whether its requested field is set;
                // the compiled delegate runs in memory against the candidates.
                var predicate = internalIdExpression
                    .AndAlso(requested.InternalDeviceTypeId != null, deviceTypeExpression)
                    .AndAlso(requested.ProtocolInstanceAddress != null,
                        x => x.ProtocolInstance.Address == requested.ProtocolInstanceAddress)
                    .AndAlso(requested.InternalProtocolAdapterId != null,
                        x => x.ProtocolAdapter.InternalId == requested.InternalProtocolAdapterId)
                    .Compile();

                Device device = filteredDevices.FirstOrDefault(predicate);

                if (device != null)
                {
                    devices.Add(device);
                    filteredDevices.Remove(device);
                }
            }

            return UserRolesFilteringHelper.FilterDevicesAllowedForUser(context, devices);
        }

        /// <summary>
        /// Lists unapproved, non-deleted devices through the legacy raw SQL listing.
        /// </summary>
        public ValueTask<PaginatedItems<IDevice>> GetPaginatedUnapprovedDevices(ApplicationDbContext context,
            string query, string sortProperty, bool sortAsc, int skip, int take)
        {
            return GetPaginatedDevicesFromRawSqlData(context, false, false, query, sortProperty,
                sortAsc, skip, take);
        }

        /// <summary>
        /// When isUnApprovedDevice is false, the method counts deleted devices in any approval
        /// state; when true, it counts unapproved devices that are not deleted.
        /// </summary>
        public int GetTotalCountForNewAndRejectedDevices(ApplicationDbContext context, bool isUnApprovedDevice)
        {
            IQueryable<Device> devices = UserRolesFilteringHelper.FilterDevicesAllowedForUserAsQuery(context,
                context.Devices);

            if (!isUnApprovedDevice)
            {
                return devices.Count(c => c.Deleted);
            }

            return devices.Count(c => !c.Approved && !c.Deleted);
        }

        /// <summary>
        /// approved is null, so approval is not filtered; only deleted devices are listed.
        /// </summary>
        public ValueTask<PaginatedItems<IDevice>> GetPaginatedDeletedDevices(ApplicationDbContext context,
            string query, string sortProperty, bool sortAsc, int skip, int take)
        {
            return GetPaginatedDevicesFromRawSqlData(context, null, true, query, sortProperty,
                sortAsc, skip, take);
        }

        /// <summary>
        /// True for null or for a sequence with no elements; Any stops after the first item.
        /// </summary>
        public static bool IsNullOrEmpty<T>(IEnumerable<T> enumerable)
            => enumerable == null || !enumerable.Any();

        #region HistoricalData

        /// <summary>
        /// Pages approved, non-deleted devices that match the view's groups (with subgroups), types
        /// (with sub-types) and device ids. Each device is then combined with its cached state,
        /// allowed group names and type name into a CurrentDataModel row, and all rows share one
        /// timestamp. Sorting uses every field's PropertyId but only the first field's direction;
        /// with no sort fields it is ascending.
        /// </summary>
        public async Task<(IEnumerable<CurrentDataModel> DeviceStates, long TotalCount)> GetStateOfDevicesAsync(
            ApplicationDbContext context,
            HistoricalDataQueryView queryView,
            int? skip,
            int? take,
            CancellationToken cancellationToken = default)
        {
            var groupIds = queryView.GroupIds?.ToArray() ?? [];
            var deviceTypeIds = queryView.DeviceTypeIds?.ToArray() ?? [];
            var sortProperties = queryView.SortByField?.Select(f => f.PropertyId).ToArray() ?? [];
            var sortAsc = queryView.SortByField?.Count > 0 ? queryView.SortByField[0].IsSortAscending : true;

            var deviceFiltersQuery = new DeviceDataQueryBuilder.FilterData(
                approved: true,
                deleted: false,
                searchQuery: null,
                groupIds: groupIds,
                includeSubGroups: true,
                deviceTypeIds: deviceTypeIds,
                includeSubTypes: true,
                userIdForPermissionFiltering: UserRolesFilteringHelper.PermissionFilterUserId,
                includeDevicesWithoutGroup: groupIds.Length == 0,
                deviceIds: queryView.DeviceIds
            );
            var query = DeviceDataQueryBuilder.GetQuery(deviceFiltersQuery, sortProperties, sortAsc, skip.GetValueOrDefault(), take,
                DevicePropertyTypeResolver, out var reader);
            // take == 0 returns the count with no rows, so the loop below adds nothing.
            var (devices, count) = await ExecuteDeviceRawQuery(context, take == 0, query, reader, cancellationToken);

            var deviceIds = devices.Select(d => d.Id).ToList();

            // States are copied from the cache only for the paged ids; a device missing there gets
            // a null StateLite.
            var deviceStates =
                CacheManager.GetCacheManagerDevice().GetDeviceStatesCopy(deviceIds, null);

            var deviceGroupsDictionary = await GetDeviceGroupNamesAsync(context, deviceIds, cancellationToken);

            var currentDataModels = new List<CurrentDataModel>();
            var now = DateTimeOffset.UtcNow;

            foreach (var model in devices)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var groupNames = deviceGroupsDictionary.TryGetValue(model.Id, out var names)
                    ? names
                    : new List<string>(0);

                var deviceType = DeviceTypesInMemoryService.FindById(model.DeviceTypeId);

                deviceStates.TryGetValue(model.Id, out var deviceState);

                currentDataModels.Add(new CurrentDataModel
                {
                    TimeStamp = now,
                    DeviceId = model.Id,
                    DeviceName = model.Name,
                    DeviceStatus = (int)model.Status,
                    DeviceComplianceStatus = (int)model.ComplianceStatus,
                    StateLite = deviceState,
                    DeviceTypeId = model.DeviceTypeId!.Value,
                    ProtocolAdapterName = Device.GetProtocolAdapterName(model.ProtocolAdapter, model.ProtocolInstance),
                    ProtocolInstanceName = Device.GetProtocolInstanceName(model.ProtocolInstance),
                    ProtocolId = model.ProtocolId,
                    ProtocolName = model.Protocol.Name,
                    GroupName = groupNames != null ? string.Join(", ", groupNames) : string.Empty,
                    DeviceTypeName = deviceType == null ? string.Empty : deviceType.Name,
                    ActiveIpAddress = model.ActiveIpAddress,
                    LastConnectionCheckTime = model.LastConnectionCheckTime,
                    LastConnectionUpdateTime = model.LastConnectionUpdateTime,
                    LastSeenTime = model.LastSeenTime,
                    LastUpdate = model.LastUpdate,
                    NewFirmwareAvailable = model.NewFirmwareAvailable
                });
            }

            return (currentDataModels, count);
        }

        /// <summary>
        /// Maps device ids to alphabetically sorted names of the groups the user may see; devices
        /// with no allowed group are absent from the result. Ids are de-duplicated before chunking,
        /// so each device id appears in only one chunk's result.
        /// </summary>
        public async Task<IReadOnlyDictionary<int, List<string>>> GetDeviceGroupNamesAsync(
            ApplicationDbContext context, IReadOnlyCollection<int> deviceIds, CancellationToken cancellationToken = default)
        {
            var result = new Dictionary<int, List<string>>();

            // Process chunks sequentially to avoid concurrency issues with shared DbContext
            foreach (var ids in deviceIds.Distinct().Chunk(MSParameterInfo.MaxDevicesPerDbQuery))
            {

                var groupedResult = await context.DeviceInDeviceGroups
                    .Join(UserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery(context),
                        deviceInDeviceGroup => deviceInDeviceGroup.DeviceGroupId,
                        deviceGroup => deviceGroup.Id,
                        (deviceInDeviceGroup, deviceGroup) =>
                            new { deviceInDeviceGroup, deviceGroup })
                    .Where(x => ids.AsEnumerable().Contains(x.deviceInDeviceGroup.DeviceId))
                    .Select(x => new { x.deviceInDeviceGroup.DeviceId, x.deviceGroup.GroupName })
                    .GroupBy(x => x.DeviceId, x => x.GroupName)
                    .ToDictionaryAsync(x => x.Key, x => x.OrderBy(n => n).ToList(), cancellationToken);

                result.AddRange(groupedResult);
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Permanently removes devices that are already flagged Deleted. It fails without changes
        /// if any id is not allowed or if none of the ids is flagged deleted. Otherwise it deletes
        /// the devices found and reports the rest in NotFoundDeviceIds, still returning Success.
        /// </summary>
        public async Task<DeleteRejectedDevicesResultDto> TryHardDeleteDeviceAsync(ApplicationDbContext context,
            params int[] deviceIds)
        {
            if (!UserRolesFilteringHelper.CheckDeviceIdsAreAllowed(context, deviceIds))
            {
                Log.Error($"Device ids do not exist or not allowed for this user: {deviceIds.ToCommaSeparated()}");
                return new DeleteRejectedDevicesResultDto {Success = false};
            }

            // Only soft-deleted devices qualify for hard deletion.
            var devicesFound = await context.Devices
                .Where(x => x.Deleted && deviceIds.AsEnumerable().Contains(x.Id)).ToArrayAsync()
                .ConfigureAwait(false);
            var deviceIdsFound = devicesFound.Select(x => x.Id).ToArray();
            if (!deviceIdsFound.Any())
            {
                Log.Error($"Device ids do not exist in rejected device list: {deviceIds.ToCommaSeparated()}");
                return new DeleteRejectedDevicesResultDto
                    {Success = false, NotFoundDeviceIds = deviceIds}; // both missing: rejected results for clients
            }

            IReadOnlyCollection<int> notFoundDeviceIds = Array.Empty<int>();
            if (deviceIdsFound.Length !=
                deviceIds.Length) // some missing: warning our sync issue in cache and db. Rejected result for clients
            {
                notFoundDeviceIds = deviceIds.Except(deviceIdsFound).ToArray();
                Log.Error(
                    $"Device ids do not exist in rejected device list: {notFoundDeviceIds.ToCommaSeparated()}");
            }

            foreach (var batch in deviceIdsFound.Chunk(1000)) // batch of batches
            {
                // Memberships are removed from the database in chunks of 1000 ids, before the
                // cache deletion below.
                await context.DeleteWhereAsync<DeviceInDeviceGroup>(x =>
                    batch.AsEnumerable().Contains(x.DeviceId)).ConfigureAwait(false);
            }

            CacheManager.DeleteDevicesHard(deviceIdsFound);
            await CacheManager.SyncToDBNowBlockingAsync(); //wait for storage
            Log.Information(
                $"Successfully deleted from devices, notes and device groups. Devices ids: {deviceIdsFound.ToCommaSeparated()}");
            return new DeleteRejectedDevicesResultDto
                {Success = true, NotFoundDeviceIds = notFoundDeviceIds, DeletedDevices = devicesFound};
        }

        //do not add context call just for extension (could cause connection leak)
        public IEnumerable<int> GetActiveDeviceTypeIdsByDeviceIds(ApplicationDbContext context,
            IEnumerable<int> deviceIds)
        {
            // The method throws InvalidArgumentException, listing the missing ids, when the number
            // of allowed devices found differs from the number of distinct requested ids.
            // Otherwise it returns the distinct ids of the resolved device types and skips devices
            // with no type.
            var dbDevices = UserRolesFilteringHelper.FilterDevicesAllowedForUser(context,
                context.Devices.Where(c => deviceIds.Contains(c.Id))).ToList();

            if (dbDevices.Count() != deviceIds.Distinct().Count())
            {
                var invalidDeviceIds = deviceIds.Except(dbDevices.Select(x => x.Id)).ToList();
                var errorMessage = $"Invalid device Id(s): {string.Join(",", invalidDeviceIds)}";
                Log.Error(errorMessage);
                throw new InvalidArgumentException(ErrorCode.NotFoundDevice, "device id", errorMessage);
            }

            var deviceTypeIds = dbDevices.Where(x => x.DeviceTypeId.HasValue).Select(x => x.DeviceTypeId.Value);

            var deviceTypes = DeviceTypesInMemoryService.FindByIds(deviceTypeIds, true);

            return deviceTypes.Select(x => x.Id).Distinct();
        }
    }
}
