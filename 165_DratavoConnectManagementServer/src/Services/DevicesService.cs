/*
 * Manages devices for the management server: it lists devices as paged views with per-user
 * permission checks and hidden-property filtering, renames devices, soft-deletes and hard-deletes
 * them, records status and compliance flag history, and finds certified-device images. Most reads
 * and writes go through the cache manager. Soft deletion and updates change state in the device
 * cache and then force a blocking sync to the database before the audit log entry is written.
 * Status and compliance history is queued into a background buffer that Run creates, so Run must
 * be called before either Save…History method. The listing methods fetch a page of devices through
 * raw SQL, load group memberships filtered by the user's allowed groups, and then build DeviceView
 * objects with protocol data, permissions and state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.CertifiedDevice;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.CertifiedDevices;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.SemanticEngine.Models.Hide;
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Connect.TransactionEngine.Communication;
using Array = System.Array;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;

namespace Dratavo.Connect.ManagementServer.Services
{
    /// <summary>
    /// Holds only injected services, the hide-condition cache and the history buffer, so the cache
    /// and the buffer persist across every call made on one instance.
    /// </summary>
    public class DevicesService : IDevicesService
    {
        /// <summary>
        /// Tags log events with this class as the source context, resolved once through reflection.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Assigned in Run and null before then, so SaveStatusFlagHistory and SaveComplianceHistory
        /// depend on Run having been called.
        /// </summary>
        private IBackgroundBuffer<DeviceStatusFlagHistoryUpdate> StatusFlagHistoryUpdateBuffer;

        /// <summary>
        /// Passed as the history limit to every UpsertStatusFlagHistoryAsync call.
        /// </summary>
        private const int MaxHistoryCount = 10;
        /// <summary>
        /// Serves both as the capacity argument given to the background buffer and as the number of
        /// devices per upsert page in BufferedStatusFlagUpdateProcessingAsync.
        /// </summary>
        private const int MaxDevicePageHistoryCount = 1000;
        /// <summary>
        /// Upper bound on device name length; UpdateDevice enforces it and TruncateQuery cuts
        /// search text to it.
        /// </summary>
        private const int DeviceNameMaxSize = 150;

        /// <summary>
        /// Keyed by device type InternalId and filled by GetStateWithHideApplied from the semantic
        /// engine's output. It is a plain Dictionary shared by all calls on this instance.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, IHideCondition>> conditionsCache = new();
        /// <summary>
        /// Placeholder values that GetSemanticPropertyValue treats as missing, compared
        /// case-insensitively.
        /// </summary>
        private readonly string[] StatusMessages = new[] { "Not Available", "Detecting" };

        /// <summary>
        /// Only stores dependencies; nothing is started here, because the history buffer is created
        /// in Run.
        /// </summary>
        public DevicesService(IProfileAndStateParserService profileAndStateParserService,
            IDevicesDatabaseService devicesDatabaseService, IDeviceGroupService deviceGroupService,
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            IDeviceStatusFlagHistoriesDatabaseService deviceStatusFlagHistoriesDatabaseService,
            IRulesDatabaseService rulesDatabaseService,
            IDeviceStateProcessingService deviceStateProcessingService, IRuleDeletionService ruleDeletionService,
            ICertifiedDevicesService certifiedDevice,
            ISemanticEngineService semanticEngineService,
            IHistoricalStateDatabaseService historicalStateDatabaseService,
            ISavedReportQueryDatabaseService savedReportQueryDatabaseService,
            IReportScheduleDatabaseService reportScheduleDatabaseService,
            INetworkInventoryDatabaseService networkInventoryDatabaseService,
            IReportJobsSchedulerService reportJobsSchedulerService, IMacrosService macrosService,
            IRulesService2 rulesService2, IProtocolAdaptersService protocolAdaptersService,
            IConsistencyManager consistencyManager,
            IUserRolesFilteringHelper userRolesFilteringHelper, ICacheManager cacheManager,
            IAuditLoggingService auditLoggingService,
            IBackgroundBufferizator backgroundBufferizator,
            ICertificateManagementService certificateManagementService)
        {
            ProfileAndStateParserService = profileAndStateParserService;
            DevicesDatabaseService = devicesDatabaseService;
            DeviceGroupService = deviceGroupService;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            DeviceStatusFlagHistoriesDatabaseService = deviceStatusFlagHistoriesDatabaseService;
            RulesDatabaseService = rulesDatabaseService;
            DeviceStateProcessingService = deviceStateProcessingService;
            RuleDeletionService = ruleDeletionService;
            CertifiedDevicesService = certifiedDevice;
            SemanticEngineService = semanticEngineService;
            HistoricalStateDatabaseService = historicalStateDatabaseService;
            SavedReportQueryDatabaseService = savedReportQueryDatabaseService;
            NetworkInventoryDatabaseService = networkInventoryDatabaseService;
            ReportScheduleDatabaseService = reportScheduleDatabaseService;
            ReportJobsSchedulerService = reportJobsSchedulerService;
            MacrosService = macrosService;
            RulesService2 = rulesService2;
            ProtocolAdaptersService = protocolAdaptersService;
            ConsistencyManager = consistencyManager;
            UserRolesFilteringHelper = userRolesFilteringHelper;
            CacheManager = cacheManager;
            AuditLoggingService = auditLoggingService;
            BackgroundBufferizator = backgroundBufferizator;
            CertificateManagementService = certificateManagementService;
        }

        private IProfileAndStateParserService ProfileAndStateParserService { get; }

        private IDevicesDatabaseService DevicesDatabaseService { get; }

        private IDeviceGroupService DeviceGroupService { get; }

        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

        private IDeviceStatusFlagHistoriesDatabaseService DeviceStatusFlagHistoriesDatabaseService { get; }

        private IRulesDatabaseService RulesDatabaseService { get; }

        private IDeviceStateProcessingService DeviceStateProcessingService { get; }

        private IRuleDeletionService RuleDeletionService { get; }

        private ICertifiedDevicesService CertifiedDevicesService { get; }

        private ISemanticEngineService SemanticEngineService { get; }

        private IHistoricalStateDatabaseService HistoricalStateDatabaseService { get; }

        private ISavedReportQueryDatabaseService SavedReportQueryDatabaseService { get; }

        private INetworkInventoryDatabaseService NetworkInventoryDatabaseService { get; }

        private IReportScheduleDatabaseService ReportScheduleDatabaseService { get; }

        private IReportJobsSchedulerService ReportJobsSchedulerService { get; }

        private IMacrosService MacrosService { get; }

        private IRulesService2 RulesService2 { get; }

        private IProtocolAdaptersService ProtocolAdaptersService { get; }

        private IConsistencyManager ConsistencyManager { get; }

        private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }

        private IAuditLoggingService AuditLoggingService { get; }

        private ICacheManager CacheManager { get; }
        
        private IBackgroundBufferizator BackgroundBufferizator { get; }
        
        private ICertificateManagementService CertificateManagementService { get; }

        /// <inheritdoc />
        public void Run()
        {
            // Registers BufferedStatusFlagUpdateProcessingAsync as the buffer's processor. The
            // buffer later hands it batches of queued updates together with a db context factory.
            StatusFlagHistoryUpdateBuffer = BackgroundBufferizator
                .GetBackgroundBuffer<DeviceStatusFlagHistoryUpdate>(BufferedStatusFlagUpdateProcessingAsync,
                    MaxDevicePageHistoryCount);
        }

        /// <inheritdoc />
        public async Task DeleteDevicesAsync(ApplicationDbContext context, IList<int> deviceIds)
        {
            // Null and empty lists are rejected before any database lookup.
            if (deviceIds.IsNullOrEmpty())
                throw new InvalidArgumentException(ErrorCode.DeviceNullInputDeviceIds, nameof(deviceIds));

            // Duplicates are collapsed so that the found-count comparison works. For example, ids
            // [5,5,7] become {5,7}, and two found devices pass the check.
            var distinctDeviceIds = new HashSet<int>(deviceIds);
            var foundDevices = DevicesDatabaseService.FindByIds(context, distinctDeviceIds).ToList();
            if (foundDevices.Count != distinctDeviceIds.Count)
            {
                // Names only the missing ids. With {5,7,9} requested and 5 and 7 found, the
                // message lists "9".
                var invalidDeviceIds =
                    string.Join(",", distinctDeviceIds.Except(foundDevices.Select(d => d.Id)));
                throw new EntityNotFoundException(ErrorCode.NotFoundDevice, invalidDeviceIds,
                    $"Invalid device ids '{invalidDeviceIds}'");
            }

            // A single already soft-deleted device fails the whole call, and nothing has been
            // changed at this point.
            if (foundDevices.Any(f => f.Deleted))
            {
                throw new InvalidStateException(ErrorCode.DeviceDeleteAlreadyDeletedError);
            }

            // Throws if any rule or saved report references these devices. The original list,
            // including any duplicates, is passed, and take does not matter because the call
            // throws on the first match.
            await CheckIfDevicesAreInUseAsync(context, deviceIds, true, 1);

            // Read once and recorded with every state update below.
            var userId = UserRolesFilteringHelper.ContextUserId;

            // Remove devices from cache
            CacheManager.GetCacheManagerDeviceGroup().RemoveDevicesFromEveryGroup(deviceIds);

            // Mark each target device as deleted
            foreach (var device in foundDevices)
            {
                Log.Information("'deleting' device Id: {DeviceId}", device.Id);
                // Deletion is a synthetic state update with Deleted = true, so the device record
                // stays in place, unlike in HardDeleteDeviceAsync.
                CacheManager.GetCacheManagerDevice().UpdateDeviceState(device.Id, null,
                    new SyntheticDTO { Deleted = true }, userId);
            }

            // Force synchronization
            await CacheManager.SyncToDBNowBlockingAsync();
            
            // All devices marked are deleted audit logging.
            AuditLoggingService.DevicesUnenroll(foundDevices);
        }

        /// <summary>
        /// Deletes every device id that the cache returns for the group. The dependency check runs
        /// here and again inside DeleteDevicesAsync.
        /// </summary>
        public async Task DeleteAllDevicesInGroupAndSubgroupsAsync(ApplicationDbContext context, int groupId)
        {
            // An unknown group fails with NotFoundDeviceGroup before any device is looked up.
            if (CacheManager.GetCacheManagerDeviceGroup().GetGroupById(groupId) == null)
                throw new EntityNotFoundException(ErrorCode.NotFoundDeviceGroup, groupId);

            // If the group has no devices, DeleteDevicesAsync rejects the empty list, unless the
            // dependency check has already thrown.
            var deviceIds = CacheManager.GetCacheManagerDeviceGroup().GetDeviceIdsByGroupId(groupId);
            await CheckIfDevicesAreInUseAsync(context, deviceIds, true, 1);

            await DeleteDevicesAsync(context, deviceIds);
        }

        /// <summary>
        /// Non-throwing use of the dependency check: it reports what references the devices instead
        /// of failing.
        /// </summary>
        public async Task<EntityDependencyView> GetAllDependenciesAsync(ApplicationDbContext context,
            List<int> deviceIds,
            bool isDelete, int take)
        {
            return await CheckIfDevicesAreInUseAsync(context, deviceIds, isDelete, take);
        }

        /// <summary>
        /// Checks rules first and then saved reports. With throwException true, the first kind
        /// found throws InvalidStateException. Otherwise the view is filled: for example, 12
        /// referencing rules with take 5 give TotalEntities 12 but only five rule entries.
        /// </summary>
        private async Task<EntityDependencyView> CheckIfDevicesAreInUseAsync(
            ApplicationDbContext context, IList<int> deviceIds, bool throwException, int take)
        {
            var resultView = new EntityDependencyView();
            var ruleQuery = new RuleQuery()
            {
                deviceIds = deviceIds as List<int> ?? deviceIds.ToList(),
            };
            var referencingRules = await RulesService2.QueryRules(context, null, ruleQuery);
            if (referencingRules.Any())
            {
                var ruleNames = string.Join(",", referencingRules.Select(r => r.Name));
                Log.Information(
                    "Devices cannot be deleted, {ReferencedRulesCount} rule(s) referencing devices: {RuleNames}",
                    referencingRules.Count, ruleNames);
                if (throwException)
                {
                    throw new InvalidStateException(ErrorCode.DeviceDeleteDevicesReferencedInRules,
                        $"{referencingRules.Count} rule(s) referencing devices: {ruleNames}");
                }

                // Counts every referencing rule, including those beyond take.
                resultView.TotalEntities += referencingRules.Count;
                foreach (var rule in referencingRules.Take(take))
                {
                    resultView.RuleIdNameDictionary.Add(rule.Id, rule.Name);
                }
            }

            // The database service returns both the full count and a list bounded by take, so the
            // count can exceed the list length.
            var (reportCount, reports) =
                await SavedReportQueryDatabaseService.FetchSavedReportListByDeviceIdsAsync(context, deviceIds, take);
            if (reports.Any())
            {
                var reportNames = string.Join(",", reports.Select(r => r.Name));
                Log.Information(
                    "Devices cannot be deleted, {ReportsCount} rule(s) referencing devices: {ReportNames}",
                    reportCount, reportNames);
                if (throwException)
                {
                    throw new InvalidStateException(ErrorCode.DeviceDeleteDevicesReferencedInReports,
                        $"{reportCount} rule(s) referencing devices: {reportNames}");
                }

                resultView.TotalEntities += reportCount;
                foreach (var report in reports)
                {
                    // Dictionary.Add throws if the same report id appears twice.
                    resultView.ReportIdNameDictionary.Add(report.Id, report.Name);
                }
            }

            // Dependency kinds this check does not examine are set to null rather than left as
            // empty dictionaries.
            resultView.DeviceIdNameDictionary = null;
            resultView.GroupMappingIdNameDictionary = null;
            resultView.ActionConfigIdNameDictionary = null;
            resultView.SavedSearchIdNameDictionary = null;
            resultView.CertificateTemplateIdNameDictionary = null;

            return resultView;
        }

        /// <inheritdoc />
        public async ValueTask<PaginatedItems<DeviceView>> GetDevices(ApplicationDbContext context, int? permUserId,
            bool? includeDeleted, int[] groupIds, int[] deviceTypeIds, bool includeSubGroups, string query,
            string sortProperty, bool sortAsc, int skip, int? take, bool evaluateHideCondition,
            IReadOnlyList<string> deviceStatePropIds, bool getDevicePerms = true, CancellationToken cancellationToken = default)
        {
            // Filled only when device type ids are given, and stays empty on the unfiltered path.
            var deviceTypeIdsList = new List<int>();
            // Shortens very long search text; see TruncateQuery.
            query = TruncateQuery(query);
            // true becomes null, while false and null both become false; the database service
            // receives this three-state value.
            var isIncludeDeleted = includeDeleted is true ? (bool?)null : false;
            // filterByRoles reports whether the user's roles restrict groups; allowedGroups is
            // used only when it is true.
            var allowedGroups =
                UserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery(context, out var filterByRoles);

            // Unfiltered path. Here groupIds is null or empty and the type list is empty, so both
            // go to the database as null or empty arrays.
            if (IsNullOrEmpty(groupIds) && IsNullOrEmpty(deviceTypeIds))
            {
                var (allDevices, allTotalCount) = await DevicesDatabaseService.GetPaginatedDevicesFromRawSqlData(
                    context, true, isIncludeDeleted, query, groupIds?.ToArray(), includeSubGroups,
                    deviceTypeIdsList.ToArray(), sortProperty, sortAsc, skip, take, cancellationToken);
                var allDeviceIds = allDevices.Select(y => y.Id).ToList();
                // Memberships are loaded only for the devices on this page, with DeviceGroup
                // included. The query runs at the ToList call further down.
                IQueryable<DeviceInDeviceGroup> allDeviceInDeviceGroupQuery = context.DeviceInDeviceGroups
                    .Where(dId => allDeviceIds.Contains(dId.DeviceId))
                    .Include(x => x.DeviceGroup);
                // When roles restrict groups, memberships outside the allowed groups are dropped.
                // Views are built per membership, so a device with no visible membership produces
                // no view.
                if (filterByRoles)
                    allDeviceInDeviceGroupQuery =
                        allDeviceInDeviceGroupQuery.Where(dInG =>
                            allowedGroups.Any(ag => ag.Id == dInG.DeviceGroupId));

                // Checked after the database query and before any views are built.
                cancellationToken.ThrowIfCancellationRequested();
                // TotalCount is the database count, not the number of views, which can differ
                // because each device gets one view per visible membership.
                return new PaginatedItems<DeviceView>
                {
                    Items = await GetDeviceViewsBasedOnSortProperty(context,
                        new PaginatedItems<IDevice>
                        {
                            Items = allDevices,
                            TotalCount = allTotalCount,
                        }, sortProperty, sortAsc, evaluateHideCondition, allDeviceInDeviceGroupQuery.ToList(),
                        deviceStatePropIds, getDevicePerms),
                    TotalCount = allTotalCount,
                };
            }

            // Expands each requested type to its non-abstract derived types. For example, type 3
            // with derived types 8 and 9 gives [3,8,9]. If none of the ids are found, the list
            // stays empty, as on the unfiltered path.
            if (!IsNullOrEmpty(deviceTypeIds))
            {
                var deviceTypes = DeviceTypesInMemoryService.FindByIds(deviceTypeIds);
                if (deviceTypes.Count != 0)
                {
                    var givenDeviceTypeIds = deviceTypes.Select(x => x.Id);
                    deviceTypeIdsList.AddRange(givenDeviceTypeIds);
                    foreach (var deviceTypeId in givenDeviceTypeIds)
                    {
                        var typeIds = DeviceTypesInMemoryService.GetNonAbstractDerivedTypeIds(deviceTypeId);
                        deviceTypeIdsList.AddRange(typeIds);
                    }
                }
            }

            // Same database call as in the unfiltered branch, now given the expanded type list.
            var (devices, totalCount) = await DevicesDatabaseService.GetPaginatedDevicesFromRawSqlData(context,
                true, isIncludeDeleted, query, groupIds?.ToArray(), includeSubGroups, deviceTypeIdsList.ToArray(),
                sortProperty, sortAsc, skip, take, cancellationToken);
            var deviceIds = devices.Select(y => y.Id).ToList();
            IQueryable<DeviceInDeviceGroup> deviceInDeviceGroupQuery = context.DeviceInDeviceGroups
                .Where(x => deviceIds.Contains(x.DeviceId));
            if (filterByRoles)
                deviceInDeviceGroupQuery =
                    deviceInDeviceGroupQuery.Where(dInG =>
                        allowedGroups.Any(ag => ag.Id == dInG.DeviceGroupId));
            // The DeviceGroup navigation is loaded along with each membership that passes the role
            // filter.
            deviceInDeviceGroupQuery = deviceInDeviceGroupQuery.Include(x => x.DeviceGroup);

            cancellationToken.ThrowIfCancellationRequested();
            return new PaginatedItems<DeviceView>
            {
                Items = await GetDeviceViewsBasedOnSortProperty(context,
                    new PaginatedItems<IDevice>
                    {
                        Items = devices,
                        TotalCount = totalCount,
                    }, sortProperty, sortAsc, evaluateHideCondition, deviceInDeviceGroupQuery.ToList(),
                    deviceStatePropIds, getDevicePerms),
                TotalCount = totalCount,
            };
        }

        /// <summary>
        /// Variant that takes a structured filter. It also returns the device type ids reported by
        /// the database, and its type expansion skips the empty-result check.
        /// </summary>
        public async Task<(PaginatedItems<DeviceView>, List<int>)> GetDevicesAsync(ApplicationDbContext context,
            int? permUserId,
            bool? includeDeleted, int[] groupIds, int[] deviceTypeIds, bool includeSubGroups, FilterExBoolBase query,
            string sortProperty, bool sortAsc, int skip, int? take, bool evaluateHideCondition,
            IReadOnlyList<string> deviceStatePropIds, bool getDevicePerms = true, CancellationToken cancellationToken = default)
        {
            // Same mapping as in GetDevices: true becomes null, and anything else becomes false.
            var isIncludeDeleted = includeDeleted is true ? (bool?)null : false;
            var deviceTypeIdsList = new List<int>();
            if (!deviceTypeIds.IsNullOrEmpty())
            {
                var deviceTypes = DeviceTypesInMemoryService.FindByIds(deviceTypeIds);
                var givenDeviceTypeIds = deviceTypes.Select(x => x.Id);
                deviceTypeIdsList.AddRange(givenDeviceTypeIds);
                foreach (var deviceTypeId in givenDeviceTypeIds)
                {
                    var typeIds = DeviceTypesInMemoryService.GetNonAbstractDerivedTypeIds(deviceTypeId);
                    deviceTypeIdsList.AddRange(typeIds);
                }
            }
            // Cancellation is checked before the database query here, and the token is also passed
            // into the query.
            cancellationToken.ThrowIfCancellationRequested();
            var deviceRangeWithTypes = await DevicesDatabaseService
                .GetPaginatedDevicesFromRawSqlDataAsync(context, true, isIncludeDeleted, query,
                    groupIds?.ToArray(), includeSubGroups, deviceTypeIdsList.ToArray(), sortProperty, sortAsc, skip,
                    take, cancellationToken);
            // Membership loading and role filtering are delegated to GetDeviceInDeviceGroupsQuery,
            // which runs asynchronously.
            var deviceInDeviceGroups = await GetDeviceInDeviceGroupsQuery(context, UserRolesFilteringHelper, deviceRangeWithTypes.DeviceRange, cancellationToken);
            var devicesPage = new PaginatedItems<DeviceView>
                {
                    Items = await GetDeviceViewsBasedOnSortProperty(context,
                        new PaginatedItems<IDevice>
                        {
                            Items = deviceRangeWithTypes.DeviceRange,
                            TotalCount = deviceRangeWithTypes.TotalCount,
                        }, sortProperty, sortAsc, evaluateHideCondition, deviceInDeviceGroups, deviceStatePropIds, getDevicePerms),
                    TotalCount = deviceRangeWithTypes.TotalCount,
                };
            // The second element is DeviceTypeIds from the database result, not the expanded list
            // built above.
            return (devicesPage, deviceRangeWithTypes.DeviceTypeIds);
        }

        /// <inheritdoc />
        public async ValueTask<IEnumerable<DeviceView>> GetDevices(ApplicationDbContext context,
            IReadOnlyList<int> deviceIds, ICollection<DeviceInDeviceGroup> deviceInDeviceGroups,
            bool evaluateHideCondition, bool filterOutInaccessibleDevices, IReadOnlyList<string> deviceStatePropIds)
        {
            // Ids that match no device are simply absent from the result; no not-found error is
            // raised here.
            var devices = DevicesDatabaseService.FindByIds(context, deviceIds);

            var deviceIdList = devices.Select(i => i.Id).ToList();
            // Loads every membership of these devices without a role filter, unlike the paged
            // listing, and the deviceInDeviceGroups parameter is not consulted.
            var allDeviceInDeviceGroup = await context.DeviceInDeviceGroups
                .Where(dId => deviceIdList.Contains(dId.DeviceId)).Include(x => x.DeviceGroup).ToListAsync();

            // Maps each device id to its permissions by permission type; readability and
            // functional permissions both come from this one lookup.
            var devicePermDictionary = await UserRolesFilteringHelper.GetDevicePermissions(context, deviceIds);

            // A device is readable only when it has a Devices permission entry that allows
            // reading; a missing entry counts as unreadable.
            bool IsDeviceReadable(int dId) =>
                devicePermDictionary.TryGetValue(dId, out var permissionValues) &&
                permissionValues.TryGetValue(PermissionTypes.Devices, out var permission) &&
                permission.CanRead();

            // Throws when the device has no permission entry, unless filterOutInaccessibleDevices
            // is set. In that case the returned permissions are used and the where clause drops
            // the device later.
            FunctionPermissions GetDeviceFunctionalPermissions(int deviceId, PermissionTypes permission)
            {
                var permissions = devicePermDictionary.GetDeviceFunctionalPermissions(deviceId, permission,
                    out var deviceNotFount);
                if (deviceNotFount && !filterOutInaccessibleDevices)
                    throw new UnauthorizedAccessException(ErrorCode.NoDevicePermissions, $"Device {deviceId} is not accessible");

                return permissions;
            }

            // Protocol adapters, instances and definitions are fetched once as collections and
            // then indexed by id for each device.
            var deviceProtocolAdapter =
                ProtocolAdaptersService.GetProtocolAdapterCachedCollection(devices.Select(x => x.ProtocolAdapterId));
            var deviceProtocolInstance =
                ProtocolAdaptersService.GetProtocolInstanceCachedCollection(devices.Select(x => x.ProtocolInstanceId));
            var deviceProtocolDefinition =
                ProtocolAdaptersService.GetProtocolCachedCollection(devices.Select(x => x.ProtocolId));

            // Every let clause runs before the where clause, so permission lookups happen even for
            // unreadable devices. A missing entry therefore throws before filtering when
            // filterOutInaccessibleDevices is false. Each device yields one view carrying all of
            // its memberships. An empty deviceStatePropIds selects every property.
            return (from device in devices
                    let groups = allDeviceInDeviceGroup.Where(x => x.Device.Id == device.Id).ToList()
                    let deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId)
                    let dView = DeviceView.BuildDeviceViewLazyLoadingVulnerable(device, deviceType,
                        deviceProtocolAdapter[device.ProtocolAdapterId],
                        deviceProtocolInstance[device.ProtocolInstanceId],
                        deviceProtocolDefinition[device.ProtocolId],
                        null,
                        groups,
                        GetDeviceFunctionalPermissions(device.Id, PermissionTypes.DeviceActionNormal),
                        GetDeviceFunctionalPermissions(device.Id, PermissionTypes.DeviceActionCertificateGenerateDeployOrRenew),
                        null,
                        null
                    )
                    let state = evaluateHideCondition && deviceStatePropIds == null
                        ? GetStateWithHideApplied(device, deviceType, deviceProtocolDefinition[device.ProtocolId])
                        : CacheManager.GetCacheManagerDevice().GetDeviceStateCopy(device.Id,
                            key => deviceStatePropIds.IsNullOrEmpty() || deviceStatePropIds.Contains(key))
                    where IsDeviceReadable(device.Id)
                    select WithState(dView, state)
            ).ToList();
        }

        /// <summary>
        /// Builds one view per pair of device and visible membership, in page order. The
        /// sort-related branch decides which state each view gets and whether the pair contributes
        /// a view at all.
        /// </summary>
        [SuppressMessage("Major Code Smell", "S3776:Cognitive Complexity of methods should not be too high",
            Justification = "<Pending>")]
        [SuppressMessage("Major Bug", "S2583:Conditionally executed code should be reachable",
            Justification = "<Pending>")]
        private async ValueTask<List<DeviceView>> GetDeviceViewsBasedOnSortProperty(ApplicationDbContext context,
            PaginatedItems<IDevice> devices, string sortProperty, bool sortAsc, bool evaluateHideCondition,
            IReadOnlyCollection<DeviceInDeviceGroup> allDeviceInDeviceGroup,
            IReadOnlyList<string> deviceStatePropIds,
            bool getDevicePerms)
        {
            var deviceView = new List<DeviceView>();
            var devicePropSortable = DevicesConstants.DevicePropSortable;
            // Fetched only when the page has devices and getDevicePerms is set; otherwise
            // functional permissions fall back to None without a not-found check.
            var devicePerm = !devices.Items.IsNullOrEmpty() && getDevicePerms ?
                await UserRolesFilteringHelper.GetDevicePermissions(context, devices.Items.Select(x => x.Id).ToList())
                : null;

            // A device missing from devicePerm throws unless evaluateHideCondition is on. When
            // devicePerm is null, deviceNotFound stays false and None is returned.
            FunctionPermissions GetDeviceFunctionalPermissions(int deviceId, PermissionTypes permission)
            {
                var deviceNotFound = false;
                var permissions = devicePerm?.GetDeviceFunctionalPermissions(deviceId, permission, out deviceNotFound) ?? FunctionPermissions.None;
                if (deviceNotFound && !evaluateHideCondition)
                    throw new UnauthorizedAccessException(ErrorCode.NoDevicePermissions, $"Device {deviceId} not permission");
                
                return permissions;
            }

            var deviceProtocolAdapter =
                ProtocolAdaptersService.GetProtocolAdapterCachedCollection(devices.Items.Select(x => x.ProtocolAdapterId));
            var deviceProtocolInstance =
                ProtocolAdaptersService.GetProtocolInstanceCachedCollection(devices.Items.Select(x => x.ProtocolInstanceId));
            var deviceProtocolDefinition =
                ProtocolAdaptersService.GetProtocolCachedCollection(devices.Items.Select(x => x.ProtocolId));
            var deviceIds = devices.Items.Select(i => i.Id).ToList();
            // A second permission lookup, made whatever getDevicePerms is, and used only for the
            // readability filter.
            var devicePermDictionary = await UserRolesFilteringHelper.GetDevicePermissions(context, deviceIds);

            bool IsDeviceReadable(int dId) =>
                devicePermDictionary.TryGetValue(dId, out var permissionValues) &&
                permissionValues.TryGetValue(PermissionTypes.Devices, out var permission) &&
                permission.CanRead();
            foreach (var device in devices.Items)
            {
                // Requires DeviceTypeId to have a value, because .Value on a null id throws. The
                // type is looked up again for each device.
                var deviceType = DeviceTypesInMemoryService.FindByIds(new[] { device.DeviceTypeId!.Value })
                    .FirstOrDefault(x => x.Id == device.DeviceTypeId);
                // A device in three visible groups yields three views, each carrying a single
                // membership; a device absent from allDeviceInDeviceGroup yields none.
                foreach (var groups in allDeviceInDeviceGroup
                             .Where(x => x.Device.Id == device.Id)
                         )
                {
                    var dId = device.Id;
                    // The view is built before the readability check, so the permission lookups,
                    // which can throw, run even for devices that are dropped next.
                    var currentDeviceView = DeviceView.BuildDeviceViewLazyLoadingVulnerable(device,
                            deviceType,
                            deviceProtocolAdapter[device.ProtocolAdapterId],
                            deviceProtocolInstance[device.ProtocolInstanceId],
                            deviceProtocolDefinition[device.ProtocolId],
                            null,
                            new List<DeviceInDeviceGroup> { groups },
                            GetDeviceFunctionalPermissions(device.Id, PermissionTypes.DeviceActionNormal),
                            GetDeviceFunctionalPermissions(device.Id, PermissionTypes.DeviceActionCertificateGenerateDeployOrRenew),
                            null,
                            null
                        );
                    
                    // Devices without Devices read permission are dropped after their view has
                    // been built.
                    if (!IsDeviceReadable(dId))
                        continue;
                    
                    // With hide evaluation on and no sort property, the branch depends on whether
                    // any requested state property id is sortable; otherwise it depends on whether
                    // sortProperty itself is sortable. When the test is false, the plain path
                    // below is taken.
                    if (!(evaluateHideCondition && sortProperty == null
                              ? deviceStatePropIds?.Any(x => devicePropSortable.Contains(x)) == true
                              : devicePropSortable.Contains(sortProperty)))
                    {
                        // Hide conditions apply only when no property ids were requested.
                        // Otherwise a filtered cache copy is used, and a non-null empty list keeps
                        // no properties, unlike the id-based GetDevices, where an empty list means
                        // all.
                        var state = evaluateHideCondition && deviceStatePropIds == null
                            ? GetStateWithHideApplied(device, deviceType, deviceProtocolDefinition[device.ProtocolId])
                            : CacheManager.GetCacheManagerDevice().GetDeviceStateCopy(device.Id,
                                key => deviceStatePropIds == null || deviceStatePropIds.Contains(key));
                        var dView = WithState(currentDeviceView, state);
                        deviceView.Add(dView);
                        continue;
                    }

                    // The sortable path always applies hide conditions, whatever
                    // evaluateHideCondition is.
                    var deviceState = GetStateWithHideApplied(device, deviceType, deviceProtocolDefinition[device.ProtocolId]);

                    // In the sortable path, a pair without a sort property or without state
                    // properties adds no view.
                    if (sortProperty == null || deviceState?.Properties == null)
                    {
                        continue;
                    }

                   // A pair whose hidden-filtered state already contains sortProperty is also
                   // skipped, so only states lacking it reach the list.
                   if (deviceState?.Properties.TryGetValue(sortProperty, out _) == true)
                    {
                        continue;
                    }

                    var dView1 = WithState(currentDeviceView, deviceState);
                    deviceView.Add(dView1);
                }
            }

            // Views follow the database page order and, within a device, the membership order.
            return deviceView;
        }

        /// <summary>
        /// Copies the device state, with the properties hidden by the type's hide conditions
        /// removed.
        /// </summary>
        private StateLite GetStateWithHideApplied(IDevice device, DeviceType deviceType, DataStructures.SystemComponentEntities.ProtocolDefinition protocol)
        {
            // A null state, null properties or an unknown type returns the state as it is, with no
            // hide filtering.
            var state = CacheManager.GetCacheManagerDevice().GetDeviceStateCopy(device.Id);
            if (state?.Properties == null || deviceType == null)
                return state;

            // The shared conditionsCache is passed in. When the semantic engine reports new
            // conditions for this type, they are stored under its InternalId for later calls.
            state.Properties = SemanticEngineService.FilteroutHiddenProperties(deviceType.InternalId, state.Properties,
                conditionsCache, protocol?.InternalId, out var newConditions);
            if (newConditions != null)
                conditionsCache[deviceType.InternalId] = newConditions;
            return state;
        }

        /// <summary>
        /// Attaches the state's properties to the view; a null state leaves it without properties.
        /// </summary>
        private DeviceView WithState(DeviceView view, StateLite state)
        {
            // Changes and returns the same view instance rather than a new one.
            view.Properties = state == null ? null : DeviceStateProcessingService.GetPropertyLiteViewsFromState(state).ToList();
            return view;
        }


        /// <summary>
        /// Null or zero items both count as empty. GetDevices passes its int[] arguments here,
        /// which arrays allow as IReadOnlyList&lt;T&gt;.
        /// </summary>
        public static bool IsNullOrEmpty<T>([NotNullWhen(true)] IReadOnlyList<T> list)
        {
            return list == null || list.Count < 1;
        }

        /// <inheritdoc />
        public async ValueTask<PaginatedItems<ComplianceInfoResultView>> GetDeviceComplianceInfo(
            ApplicationDbContext context, ComplianceInfoQueryView query)
            => await DevicesDatabaseService.GetDeviceComplianceInfoAsync(context, query);

        /// <summary>
        /// Only queries longer than 150 characters that contain "~" are changed. For a query of
        /// name~ followed by 200 quoted characters, the text after the separator loses its quotes,
        /// is cut to 150 characters, and Replace swaps it in, leaving the quotes around 150
        /// characters.
        /// </summary>
        private static string TruncateQuery(string query)
        {
            if (query != null && query.Length > DeviceNameMaxSize)
            {
                // Splits at most once, on the first "~ " or "~", and drops empty pieces, so a
                // query with nothing after the separator stays unchanged.
                var splittedQuery = query.Split(new[] { "~ ", "~" }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (splittedQuery.Length > 1)
                {
                    splittedQuery[1] = splittedQuery[1].Trim('\"');
                    var truncatedString = splittedQuery[1].Truncate(DeviceNameMaxSize);
                    // Replace changes every occurrence of the unquoted text in the query, not only
                    // the one after the separator.
                    query = query.Replace(splittedQuery[1], truncatedString);
                }
            }

            return query;
        }

        /// <inheritdoc />
        public ICollection<DeviceInDeviceGroup> GetDeviceInDeviceGroups(ApplicationDbContext context,
            IReadOnlyCollection<int> deviceIds)
        {
            // Delegates directly to the database service, without any role filtering.
            return DevicesDatabaseService.GetDeviceInDeviceGroups(context, deviceIds);
        }

        /// <inheritdoc />
        public StateLite GetDeviceState(ApplicationDbContext context, int deviceId)
            => CacheManager.GetCacheManagerDevice().GetDeviceStateCopy(deviceId);

        /// <inheritdoc />
        public async ValueTask<(PaginatedItems<UnapprovedDeviceView> Devices, int CountWithChildGroups)> GetUnApprovedDevices(
            ApplicationDbContext context, string query, string sortProperty, bool sortAsc, int skip, int take)
        {
            // The page's TotalCount comes from this query, while the second tuple element is a
            // separate count from GetTotalCountForNewAndRejectedDevices with true.
            var devices =
                await DevicesDatabaseService.GetPaginatedUnapprovedDevices(context, query, sortProperty, sortAsc,
                    skip, take);

            // Passing true here and false in GetDeletedDevices selects which of the two counts is
            // returned.
            var totalCount = DevicesDatabaseService.GetTotalCountForNewAndRejectedDevices(context, true);

            var devicesPage = new PaginatedItems<UnapprovedDeviceView>
            {
                Items = GetUnapprovedDeviceViews(devices),
                TotalCount = devices.TotalCount
            };
            return (devicesPage, totalCount);
        }

        public async ValueTask<(PaginatedItems<UnapprovedDeviceView> Devices, int CountWithChildGroups)> GetDeletedDevices(
            ApplicationDbContext context, string query, string sortProperty, bool sortAsc, int skip, int take)
        {
            // Same flow as GetUnApprovedDevices, but with the deleted-device page and false for
            // the count query.
            var devices =
                await DevicesDatabaseService.GetPaginatedDeletedDevices(context, query, sortProperty, sortAsc,
                    skip, take);

            var totalCount = DevicesDatabaseService.GetTotalCountForNewAndRejectedDevices(context, false);

            var devicesPage = new PaginatedItems<UnapprovedDeviceView>
            {
                Items = GetUnapprovedDeviceViews(devices),
                TotalCount = devices.TotalCount
            };
            return (devicesPage, totalCount);
        }

        /// <inheritdoc />
        public async Task UpdateDevice(ApplicationDbContext context, int deviceId, DeviceView device)
        {
            // Validation order: null view, then a blank name or one over 150 characters, then
            // existence in the cache, then permission. Each check throws before any state changes.
            if (device == null)
                throw new InvalidArgumentException(ErrorCode.InvalidArgument, nameof(device));

            if (string.IsNullOrWhiteSpace(device.Name) || device.Name.Length > DeviceNameMaxSize)
                throw new InvalidArgumentException(ErrorCode.DeviceInvalidInputName, nameof(device.Name));

            var cacheManagerDevice = CacheManager.GetCacheManagerDevice();
            if (!cacheManagerDevice.GetDeviceExists(deviceId))
                throw new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceId, $"Invalid device id '{deviceId}'");

            if (!UserRolesFilteringHelper.CheckDeviceIdIsAllowed(context, deviceId))
                throw new UnauthorizedAccessException(ErrorCode.DeviceActionInsufficientUserPermissions,
                    "User does not have sufficient device action permissions to execute action \"Update Device\"");

            var userId = UserRolesFilteringHelper.ContextUserId;

            // The old name and description are read from the cache before updating, for the audit
            // record. Both audit values carry device.Id from the view rather than the deviceId
            // argument.
            var oldValue = new DeviceUpdateInfo(
                device.Id,
                cacheManagerDevice.GetName(deviceId),
                cacheManagerDevice.GetDescription(deviceId));
            // Name, description and status are written in one synthetic update; macro resolution
            // may overwrite the name afterwards.
            cacheManagerDevice.UpdateDeviceState(deviceId, null, new SyntheticDTO
            {
                Name = device.Name,
                Description = device.Description,
                Status = device.Status
            }, userId);

            // Macros are resolved only when the device still has state in the cache.
            var deviceInCache = cacheManagerDevice.GetDeviceStateCopy(deviceId);
            var newName = device.Name;
            if (deviceInCache != null)
            {
                // A name containing macros is resolved for this device and written as a second
                // update, and the resolved text is what the audit log records.
                var probe = MacrosService.AnalyzeString(device.Name);
                if (probe.HasMacros)
                {
                    newName = await probe.ResolveMacrosForDeviceAsync(deviceId);
                    cacheManagerDevice.UpdateDeviceState(deviceId, null, new SyntheticDTO
                    {
                        Name = newName
                    }, userId);
                }
            }

            
            // Force synchronization
            await CacheManager.SyncToDBNowBlockingAsync();
            // Device updated
            var newValue =
                new DeviceUpdateInfo(device.Id, newName,
                    device.Description);
            // Written only after the blocking sync has finished, with the resolved name as the new
            // value.
            this.AuditLoggingService.DeviceUpdate(deviceId, newName, newValue, oldValue);
        }

        public async ValueTask<DeviceUsageView> GetDeviceUsageUnion(ApplicationDbContext context,
            IReadOnlyCollection<int> deviceIds)
        {
            // All ids must be allowed for the user, otherwise the call throws before any rule
            // query runs.
            if (!UserRolesFilteringHelper.CheckDeviceIdsAreAllowed(context, deviceIds))
                throw new UnauthorizedAccessException(ErrorCode.DeviceActionInsufficientUserPermissions,
                    "User does not have sufficient permissions to get access to the devices");

            var ruleQuery = new RuleQuery();
            ruleQuery.AddDeviceIds(deviceIds.ToArray());
            var rules = await RulesService2.QueryRules(context, null, ruleQuery);
            // True when at least one rule references at least one of the devices.
            return new DeviceUsageView { IncludedInRules = rules.Any() };
        }

        public (byte[], string) GetDeviceImage(ApplicationDbContext context, int deviceId)
        {
            // Throws for an unknown or inactive device. A null certified match still reaches the
            // path helper, with a null image name.
            var certifiedDevice = LookupCertifiedDeviceView(context, deviceId);
            return CertifiedDeviceImageUtilities.GetImageContentFromPath(
                CertifiedDeviceImageUtilities.GetImagePath(MSParameterInfo.DeviceImagesDir,
                    certifiedDevice?.Image));
        }

        public (byte[], string, int) GetDeviceCarouselImage(ApplicationDbContext context,
            int deviceId, int index)
        {
            var certifiedDevice = LookupCertifiedDeviceView(context, deviceId);
            // A missing certified match or an index outside 0..Count-1 returns empty bytes,
            // "image/jpeg" and a count of 0.
            if (certifiedDevice != null && index >= 0 && index < certifiedDevice.CarouselImages.Count)
            {
                var (data, type) = CertifiedDeviceImageUtilities.GetImageContentFromPath(
                    CertifiedDeviceImageUtilities.GetImagePath(MSParameterInfo.DeviceImagesDir,
                        certifiedDevice.CarouselImages[index]));

                // The third element is the total number of carousel images, alongside the one
                // requested by index.
                return (data, type, certifiedDevice.CarouselImages.Count);
            }

            else return (Array.Empty<byte>(), "image/jpeg", 0);
        }

        public IList<ProfilePropertyView> GetConnectProperties()
        {
            var propertyViews = new List<ProfilePropertyView>();
            // Wraps each synthetic profile property in a view, keeping the order of the source.
            DeviceTypesInMemoryService.GetSyntheticProfileProperties().ToList()
                .ForEach(p => propertyViews.Add(new ProfilePropertyView(p)));
            return propertyViews;
        }

        public async Task<List<DeviceStatusFlagHistoryView>> GetDeviceStatusFlagHistoriesAsync(
            ApplicationDbContext context,
            int deviceId)
        {
            // Only active devices qualify; unknown or inactive ids throw NotFoundDevice.
            var device = DevicesDatabaseService.FindActiveDeviceById(context, deviceId);
            if (device == null)
                throw new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceId,
                    $"Invalid device id '{deviceId}'");

            var statusFlagHistoryViews = new List<DeviceStatusFlagHistoryView>();
            var statusFlagHistories =
                DeviceStatusFlagHistoriesDatabaseService.FindByDeviceId(context, deviceId).ToList();
            // Only entries tied to a rule contribute ids, and the rules are then fetched in one
            // batch.
            var ruleIds = statusFlagHistories.Select(h => h.RuleId)
                .Where(h => h.HasValue).Select(v => v!.Value).ToList();
            var ruleList = await RulesDatabaseService.FindLightByIdsAsync(context, ruleIds);
            statusFlagHistories.ForEach(p =>
            {
                // The rule name is null when the entry has no rule or the rule was not found.
                var ruleName = ruleList.FirstOrDefault(r => r.Id == p.RuleId)?.Name;
                statusFlagHistoryViews.Add(new DeviceStatusFlagHistoryView(p, ruleName));
            });

            return statusFlagHistoryViews;
        }

        /// <summary>
        /// Only queues a status entry with null compliance; the write happens later in
        /// BufferedStatusFlagUpdateProcessingAsync.
        /// </summary>
        public void SaveStatusFlagHistory(int[] deviceIds, DeviceStatus status, int? ruleId, int? userId,
            string comment)
            =>
                StatusFlagHistoryUpdateBuffer.Add(new DeviceStatusFlagHistoryUpdate(deviceIds, status, null, ruleId,
                    userId, comment));

        /// <summary>
        /// Only queues a compliance entry with null status, through the same buffer as status
        /// updates.
        /// </summary>
        public void SaveComplianceHistory(int[] deviceIds, ComplianceStatus complianceStatus, int? ruleId, int? userId,
            string comment)
            =>
                StatusFlagHistoryUpdateBuffer.Add(new DeviceStatusFlagHistoryUpdate(deviceIds, null, complianceStatus,
                    ruleId, userId, comment));

        /// <summary>
        /// Concatenates the text of every file matching the extension pattern, such as "*.xml",
        /// each followed by a newline. Read errors are logged and rethrown as
        /// FailedOperationException, and a missing directory throws InvalidArgumentException.
        /// </summary>
        public string LoadRendererDefinitionsFromDirectory(string xmlDirectory, string extension,
            SearchOption option)
        {
            if (Directory.Exists(xmlDirectory))
            {
                try
                {
                    var stringBuilder = new StringBuilder();
                    var files = Directory.GetFiles(xmlDirectory, extension, option);

                    foreach (var file in files)
                    {
                        // The using declaration disposes each reader at the end of its loop
                        // iteration.
                        using var textReader = File.OpenText(file);
                        stringBuilder.AppendLine(textReader.ReadToEnd());
                    }

                    return stringBuilder.ToString();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to read property renderer definitions.");
                    throw new FailedOperationException(ErrorCode.FailedFileOperation,
                        "Failed to read property renderer definitions due to " + ex.Message);
                }
            }

            Log.Error("{XmlDirectory} is not valid directory!", xmlDirectory);
            throw new InvalidArgumentException(ErrorCode.InvalidDirectory,
                xmlDirectory + " is not valid directory!");
        }

        /// <summary>
        /// Returns the value of "base-module#model-id", or null when the state lacks it; Properties
        /// is expected to be non-null.
        /// </summary>
        private static string? GetDeviceModel(StateLite stateLite)
        {
            return stateLite.Properties.TryGetValue("base-module#model-id",
                out string? model)
                ? model
                : null;
        }

        /// <summary>
        /// Builds a property-to-semantic-type map once per device type, then fills name, IP
        /// address, serial number and IMEI for devices whose type has a map and whose state exists.
        /// </summary>
        [SuppressMessage("Major Code Smell", "S3776:Cognitive Complexity of methods should not be too high",
            Justification = "<Pending>")]
        private List<UnapprovedDeviceView> GetUnapprovedDeviceViews(PaginatedItems<IDevice> devices)
        {
            var unapprovedDevicesView = new List<UnapprovedDeviceView>();
            var propertySemanticTypeDictionaryMappings =
                new Dictionary<int, IDictionary<string, DataPointSemanticType>>();
            // Devices without a type id are left out of the type lookup.
            var deviceTypeIds = devices.Items.Where(x => x.DeviceTypeId.HasValue).Select(x => x.DeviceTypeId!.Value);
            var deviceTypes = DeviceTypesInMemoryService.FindByIds(deviceTypeIds, false);

            foreach (var deviceType in deviceTypes)
            {
                var propertySemanticTypeDictionary =
                    SemanticEngineService.GetPropertySemanticTypeDictionary(deviceType.InternalId);
                // Types without a dictionary get no entry, so their devices receive no semantic
                // values.
                if (propertySemanticTypeDictionary != null)
                {
                    propertySemanticTypeDictionaryMappings.Add(deviceType.Id, propertySemanticTypeDictionary);
                }
            }

            var deviceProtocolAdapter = ProtocolAdaptersService.GetProtocolAdapterCachedCollection(
                devices.Items?.Select(x => x.ProtocolAdapterId));
            var deviceProtocolInstance = ProtocolAdaptersService.GetProtocolInstanceCachedCollection(
                devices.Items?.Select(x => x.ProtocolInstanceId));

            foreach (var device in devices.Items)
            {
                // Null when the device has no type id or its type was not returned.
                var deviceType = deviceTypes.FirstOrDefault(x => x.Id == device.DeviceTypeId);

                var unapprovedDevice = new UnapprovedDeviceView(device,
                    deviceType,
                    deviceProtocolAdapter[device.ProtocolAdapterId],
                    deviceProtocolInstance[device.ProtocolInstanceId],
                    ProtocolAdaptersService.GetProtocolById(device.ProtocolId));

                var stateLite = ProfileAndStateParserService.GetStateLite(device.Id);
                if (stateLite != null)
                {
                    // GetValueOrDefault turns a null type id into 0, which matches only if a
                    // mapping exists under Id 0.
                    if (propertySemanticTypeDictionaryMappings.TryGetValue(device.DeviceTypeId.GetValueOrDefault(),
                            out var propertySemanticTypeDictionary))
                    {
                        // The MEID and model values are computed but discarded here.
                        var (name, ipAddress, serialNumber, imei, _, _) =
                            GetSemanticPropertyValue(stateLite, propertySemanticTypeDictionary);
                        unapprovedDevice.AssignSemanticProperty(name, ipAddress, serialNumber, imei);
                    }
                }

                unapprovedDevicesView.Add(unapprovedDevice);
            }

            return unapprovedDevicesView;
        }

        /// <summary>
        /// For each property id that has a semantic type and a value in the state, assigns the
        /// value to the matching output. Several properties of one type are joined with commas; for
        /// example, two DeviceName values "a" and "b" give "a,b".
        /// </summary>
        private (string name, string ipAddress, string serialNumber, string imei, string meId, string model)
            GetSemanticPropertyValue(StateLite stateLite,
                IDictionary<string, DataPointSemanticType> propertySemanticTypeDictionary)
        {
            var name = string.Empty;
            var serialNumber = string.Empty;
            var imei = string.Empty;
            var meId = string.Empty;
            var model = string.Empty;
            var ipAddress = string.Empty;
            foreach (var pairValue in propertySemanticTypeDictionary)
            {
                var propertyId = pairValue.Key;
                var semanticType = pairValue.Value;
                if (!stateLite.Properties.TryGetValue(propertyId, out var value))
                    continue;

                // Blank values and the placeholders "Not Available" or "Detecting", in any case,
                // are skipped with a warning.
                if (string.IsNullOrWhiteSpace(value) || StatusMessages.Contains(value, StringComparer.OrdinalIgnoreCase))
                {
                    Log.Warning("State: {PropertyId} has empty value. Skipping assign the value.", propertyId);
                    continue;
                }

                switch (semanticType)
                {
                    // These semantic types are recognised but produce no output value.
                    case DataPointSemanticType.DeviceOSType:
                        continue;
                    case DataPointSemanticType.DeviceOSVersion:
                        continue;
                    case DataPointSemanticType.Manufacturer:
                        continue;
                    case DataPointSemanticType.DeviceName:
                        name = name == string.Empty ? value : name + "," + value;
                        continue;
                    case DataPointSemanticType.IPv4:
                        // Default addresses and values already collected are skipped. Values A, A,
                        // B give "A,B".
                        if (GlobalConstants.DefaultIpAddressList.Contains(value) ||
                            ipAddress.Split(',').Contains(value))
                            continue;

                        ipAddress = ipAddress == string.Empty ? value : ipAddress + "," + value;
                        continue;
                    case DataPointSemanticType.SerialNumber:
                        serialNumber = serialNumber == string.Empty ? value : serialNumber + "," + value;
                        continue;
                    case DataPointSemanticType.IMEI:
                        imei = imei == string.Empty ? value : imei + "," + value;
                        continue;
                    case DataPointSemanticType.MEID:
                        meId = meId == string.Empty ? value : meId + "," + value;
                        continue;
                    case DataPointSemanticType.HardwareModel:
                        model = model == string.Empty ? value : model + "," + value;
                        continue;
                    case DataPointSemanticType.UDID:
                        continue;
                    // Unexpected semantic types are logged at error level and ignored.
                    default:
                        Log.Error("Invalid Semantic Type: {DataPointSemanticType}", semanticType);
                        continue;
                }
            }

            return (name, ipAddress, serialNumber, imei, meId, model);
        }
        
        /// <summary>
        /// Static, so callers pass in the context and filtering helper. Memberships are limited to
        /// the given devices and, when roles require it, to allowed groups, with DeviceGroup
        /// loaded.
        /// </summary>
        internal static async Task<List<DeviceInDeviceGroup>> GetDeviceInDeviceGroupsQuery(
            ApplicationDbContext applicationDbContext, IUserRolesFilteringHelper userRolesFilteringHelper,
            IReadOnlyList<IDevice> deviceRangeWithTypes, CancellationToken cancellationToken2)
        {
            var deviceIds = deviceRangeWithTypes.Select(y => y.Id).ToList();
            var allDeviceInDeviceGroupQuery = applicationDbContext.DeviceInDeviceGroups
                .Where(x => deviceIds.Contains(x.DeviceId));
            var allowedGroupsQuery =
                userRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery(
                    applicationDbContext, out var filterByRoles);
            if (filterByRoles)
                allDeviceInDeviceGroupQuery =
                    allDeviceInDeviceGroupQuery.Where(dInG =>
                        allowedGroupsQuery.Any(ag => ag.Id == dInG.DeviceGroupId));
            var allDeviceInDeviceGroup = await allDeviceInDeviceGroupQuery
                .Include(x => x.DeviceGroup)
                .ToListAsync(cancellationToken2);
            return allDeviceInDeviceGroup;
        }

        /// <summary>
        /// Writes queued history in pages of at most 1000 distinct devices. A second update for a
        /// device already in the current page is deferred to a later round, so updates A then B for
        /// device 7 are written in that order. Failed pages are logged and dropped.
        /// </summary>
        private async Task BufferedStatusFlagUpdateProcessingAsync(
            IReadOnlyList<DeviceStatusFlagHistoryUpdate> items, Func<ApplicationDbContext> dbContextFactory,
            CancellationToken cancellationToken)
        {
            // This method owns the context: it disposes it after each full page and in the finally
            // block.
            var dbContext = dbContextFactory.Invoke();
            try
            {
                var skippedItems = new List<DeviceStatusFlagHistoryUpdate>();
                var bufferItems = items;
                // Each round processes the items deferred by the previous one, until a round
                // defers nothing.
                while (bufferItems.Any())
                {
                    var i = 0;
                    var page = new Dictionary<int, DeviceStatusFlagHistoryUpdateInfo>();
                    foreach (var item in bufferItems)
                    {
                        // Cancellation is checked per item; the page in progress is then abandoned
                        // without a flush.
                        if (cancellationToken.IsCancellationRequested)
                            break;

                        foreach (var did in item.DeviceIds)
                        {
                            // Keeps one entry per device in a page by deferring the duplicate
                            // together with only this device id.
                            if (page.ContainsKey(did))
                            {
                                skippedItems.Add(new DeviceStatusFlagHistoryUpdate(did, item.UpdateInfo));
                                continue;
                            }

                            // The page is flushed when it already holds 1000 devices. For 2500
                            // distinct ids, the pages hold 1000, 1000 and 500.
                            if (i == MaxDevicePageHistoryCount)
                            {
                                try
                                {
                                    await DeviceStatusFlagHistoriesDatabaseService
                                        .UpsertStatusFlagHistoryAsync(dbContext, page,
                                            MaxHistoryCount)
                                        .ConfigureAwait(false);
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex, "Failed to save statuses of {KeysCount} devices",
                                        page.Keys.Count);
                                }

                                // Set to 1 because the current id is added to the new page just
                                // below.
                                i = 1;
                                page = new Dictionary<int, DeviceStatusFlagHistoryUpdateInfo>();
                                dbContext.Dispose();
                                // A fresh context is used for each page after a flush.
                                dbContext = dbContextFactory.Invoke();
                            }
                            else
                            {
                                i++;
                            }

                            page[did] = item.UpdateInfo;
                        }
                    }

                    if (cancellationToken.IsCancellationRequested)
                        break;
                    if (page.Any())
                    {
                        try
                        {
                            await DeviceStatusFlagHistoriesDatabaseService
                                .UpsertStatusFlagHistoryAsync(dbContext, page,
                                    MaxHistoryCount)
                                .ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "Failed to save statuses of {KeysCount} devices",
                                page.Keys.Count);
                        }
                    }

                    // The deferred updates become the next round's input, and a new list collects
                    // further duplicates.
                    bufferItems = skippedItems;
                    skippedItems = new List<DeviceStatusFlagHistoryUpdate>();
                }
            }
            finally
            {
                dbContext.Dispose();
            }
        }

        public async Task HardDeleteDeviceAsync(ApplicationDbContext context, IEnumerable<int> deviceIds)
        {
            // Duplicates are removed once, and the network inventory entries are removed first,
            // before the device rows.
            var distinctDeviceIds = deviceIds.Distinct().ToArray();
            await NetworkInventoryDatabaseService.RemoveDeviceIdsAsync(context, distinctDeviceIds)
                .ConfigureAwait(false);
            // Certificate ids are read before the devices are deleted; the certificates themselves
            // are removed near the end.
            var certIdsToDelete =
                await CertificateManagementService.GetCertificateIdsByDeviceIdsAsync(context, distinctDeviceIds);
            var deleteResult =
                await DevicesDatabaseService.TryHardDeleteDeviceAsync(context, distinctDeviceIds).ConfigureAwait(false);
            // On failure this throws NotFoundDevice, after the network inventory entries have
            // already been removed.
            if (!deleteResult.Success)
            {
                Log.Error("Invalid device ids in trying to hard delete the device: {ToCommaSeparated}", distinctDeviceIds.ToCommaSeparated());
                throw new InvalidArgumentException(ErrorCode.NotFoundDevice, nameof(deviceIds));
            }

            var deletedDevices = deleteResult.DeletedDevices.ToArray();
            // All later cleanup uses the ids actually deleted, not the requested ones.
            var deletedDeviceIds = deletedDevices.Select(x => x.Id).ToArray();

            await RuleDeletionService.DeleteDeviceRulesAsync(context, deletedDeviceIds).ConfigureAwait(false);
            HistoricalStateDatabaseService.DeleteHistoricalDataByDeviceIds(context, deletedDeviceIds);
            // Returns the ids of saved reports affected by removing the devices; their schedules
            // are cleaned up below.
            var deletedReportIdList = await SavedReportQueryDatabaseService
                .RemoveDeviceIdsFromSavedReportQuery(context, deletedDeviceIds)
                .ConfigureAwait(false);

            // For each affected report, the scheduled job is removed before the schedule record.
            foreach (var reportSchedule in ReportScheduleDatabaseService.GetAllReportSchedules(context)
                         .Where(x => deletedReportIdList.Contains(x.ReportId)))
            {
                await ReportJobsSchedulerService.DeleteScheduledJobAsync(reportSchedule);
                ReportScheduleDatabaseService.DeleteReportSchedule(context, reportSchedule.ReportId);
            }

            await DeviceStatusFlagHistoriesDatabaseService
                .DeleteDeviceStatusFlagHistoryByDeviceIdsAsync(context, deletedDeviceIds).ConfigureAwait(false);

            await CertificateManagementService.HardDeleteCertificatesAsync(context, certIdsToDelete);

            // Audit logging and the consistency manager are notified only after every cleanup step
            // has finished.
            AuditLoggingService.DevicesHardDeleted(deletedDevices);
            ConsistencyManager.OnDevicesHardDeleted(deletedDevices);

            Log.Information("Successfully hard deleted devices: {ToCommaSeparated}", deletedDeviceIds.ToCommaSeparated());
        }

        private CertifiedDeviceView LookupCertifiedDeviceView(ApplicationDbContext context,
            int deviceId)
        {
            // Only active devices can be looked up; others throw NotFoundDevice.
            var device = DevicesDatabaseService.FindActiveDeviceById(context, deviceId);
            if (device == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceId,
                    $"Invalid device id '{deviceId}'");
            }

            var stateLite = ProfileAndStateParserService.GetStateLite(device.Id);
            // Without state or without a model property, the certified lookup gets a null model.
            var model = stateLite != null ? GetDeviceModel(stateLite) : null;
            if (model != null)
            {
                model = ProfileAndStateParserService.ParseModelName(model);
            }

            // Requires the device to have a type id, because .Value on null throws.
            return CertifiedDevicesService.LookupCertifiedDeviceType(device.DeviceTypeId!.Value, model);
        }
    }
}
