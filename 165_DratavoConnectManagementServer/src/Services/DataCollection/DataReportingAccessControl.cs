/*
 * Works out which saved report queries a user may see by comparing the device groups, device types
 * and devices each report references with what the role filtering helper allows.
 * GetRestrictedSavedReportQueryIdsAsync runs three local passes in a fixed order: groups, then
 * types, then devices. All three write into the same two sets of report ids, so a report's final
 * status depends on every pass that touches it. A pass is skipped when the helper says its filter
 * is disabled. The CheckReportPermissions overloads test one report's id lists directly and fail
 * on the first list that holds a disallowed id.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.WebEntities.ReportEntities;

namespace Dratavo.Connect.ManagementServer.Services.DataCollection
{
    /// <summary>
    /// Implementation of <see cref="IDataReportingAccessControl" />.
    /// </summary>
    public class DataReportingAccessControl
        : IDataReportingAccessControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataReportingAccessControl" /> class.
        /// </summary>
        public DataReportingAccessControl(
            IUserRolesFilteringHelper userRolesFilteringHelper,
            ISavedReportQueryDatabaseService savedReportQueryDatabaseService,
            IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            UserRolesFilteringHelper = userRolesFilteringHelper;
            SavedReportQueryDatabaseService = savedReportQueryDatabaseService;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
        }

        /// <summary>
        /// Supplies the allow checks and the enabled flags for group, type and device filtering
        /// that both public methods use.
        /// </summary>
        private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }
        /// <summary>
        /// Used only by the async passes, to load rows that pair a report id with a group, device
        /// type or device id.
        /// </summary>
        private ISavedReportQueryDatabaseService SavedReportQueryDatabaseService { get; }
        /// <summary>
        /// Used only by the device type pass, as the source of known type ids.
        /// </summary>
        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

        /// <summary>
        /// Returns two disjoint sets. Restricted reports are those where some pass found all of the
        /// report's ids disallowed and no pass found a mix. Partially restricted reports are those
        /// where at least one pass found both allowed and disallowed ids. A report with no rows for
        /// a kind is untouched by that kind's pass, and a report fully allowed in every enabled
        /// pass is in neither set.
        /// </summary>
        public async Task<IDataReportingAccessControl.RestrictedReports> GetRestrictedSavedReportQueryIdsAsync(
            ApplicationDbContext context,
            CancellationToken cancellationToken)
        {
            // Both sets stay disjoint: marking a report partial removes it from restrictedIds, and
            // a restricted mark is skipped for reports already partial.
            var restrictedIds = new HashSet<int>();
            var partiallyRestrictedIds = new HashSet<int>();

            // Checked before each pass so a cancelled request stops between database reads; the
            // token is also passed into each read.
            cancellationToken.ThrowIfCancellationRequested();
            // Order matters. A later mixed result moves an earlier restricted report to partial,
            // but no pass removes a report from both sets, so an earlier restriction survives a
            // later fully allowed result.
            await ApplyDeviceGroupRestrictionsAsync();

            cancellationToken.ThrowIfCancellationRequested();
            await ApplyDeviceTypeRestrictionsAsync();

            cancellationToken.ThrowIfCancellationRequested();
            await ApplyDeviceRestrictionsAsync();

            return new IDataReportingAccessControl.RestrictedReports(restrictedIds, partiallyRestrictedIds);

            // Takes no parameters; it captures context, cancellationToken and both sets from the
            // enclosing method.
            async ValueTask ApplyDeviceGroupRestrictionsAsync()
            {
                // Only the out flag is used; the returned query is discarded. When the flag is
                // false no group filtering applies and this pass changes nothing.
                UserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery(context, out var filterEnabled);
                if (filterEnabled)
                {
                    var allReportIdGroups = await SavedReportQueryDatabaseService.GetAllReportQueryGroupIdsAsync(context, cancellationToken);

                    // mapping collects each report's group ids. allGroupIdsInReports is their
                    // union, so the allowed check below runs once over every distinct id instead
                    // of once per report.
                    var mapping = new Dictionary<int, HashSet<int>>();
                    var allGroupIdsInReports = new HashSet<int>();

                    foreach (var row in allReportIdGroups)
                    {
                        // The first row seen for a report creates its set, and duplicate rows
                        // collapse because the ids go into HashSets.
                        if (!mapping.TryGetValue(row.SavedReportQueryId, out var groupsForReport))
                        {
                            groupsForReport = new HashSet<int>();
                            mapping.Add(row.SavedReportQueryId, groupsForReport);
                        }

                        groupsForReport.Add(row.GroupId);
                        allGroupIdsInReports.Add(row.GroupId);
                    }

                    // Any report group id missing from this result counts as disallowed for every
                    // report that references it.
                    var allowedGroupIds = UserRolesFilteringHelper.FilterToAllowedGroupIdsForUser(context, allGroupIdsInReports).ToHashSet();

                    // Example: with allowed groups {1}, a report with groups {1, 2} is mixed and
                    // becomes partial, one with {2, 3} has only disallowed groups and becomes
                    // restricted, and one with {1} is left unchanged.
                    foreach (var mappingKvp in mapping)
                    {
                        var allowedGroupsNotFound = false;
                        var allowedGroupsButFound = false;

                        foreach (var groupId in mappingKvp.Value)
                        {
                            if (allowedGroupIds.Contains(groupId))
                            {
                                allowedGroupsButFound = true;
                            }
                            else
                            {
                                allowedGroupsNotFound = true;
                            }

                            // Once both flags are set the outcome is fixed, so the remaining ids
                            // are not examined.
                            if (allowedGroupsNotFound && allowedGroupsButFound)
                            {
                                break;
                            }
                        }

                        if (allowedGroupsNotFound && allowedGroupsButFound)
                        {
                            partiallyRestrictedIds.Add(mappingKvp.Key);
                            restrictedIds.Remove(mappingKvp.Key);
                        }
                        else if (allowedGroupsNotFound && !partiallyRestrictedIds.Contains(mappingKvp.Key))
                        {
                            restrictedIds.Add(mappingKvp.Key);
                        }
                    }
                }
            }

            // Works like the group pass but builds its allowed set differently, as the existing
            // comment below explains.
            async ValueTask ApplyDeviceTypeRestrictionsAsync()
            {
                // Again only the out flag matters; when it is false the type pass is skipped.
                UserRolesFilteringHelper.GetAllowedDeviceTypesAsQuery(context, out var deviceTypeFilterEnabled);
                if (deviceTypeFilterEnabled)
                {
                    var allReportIdTypes = await SavedReportQueryDatabaseService.GetAllReportQueryDeviceTypeIdsAsync(context, cancellationToken);

                    var mapping = new Dictionary<int, HashSet<int>>();
                    var allDeviceTypesInReports = new HashSet<int>();

                    foreach (var row in allReportIdTypes)
                    {
                        if (!mapping.TryGetValue(row.SavedReportQueryId, out var typesForReport))
                        {
                            typesForReport = new HashSet<int>();
                            mapping.Add(row.SavedReportQueryId, typesForReport);
                        }

                        typesForReport.Add(row.DeviceTypeId);
                        allDeviceTypesInReports.Add(row.DeviceTypeId);
                    }

                    // Keeps only the type ids that appear in some report, are returned by
                    // GetAllDeviceTypeIds(false) and are allowed for the user. Any other report
                    // type id counts as not allowed.
                    var allowedDeviceTypes = DeviceTypesInMemoryService.GetAllDeviceTypeIds(false)
                        .Where(x => allDeviceTypesInReports.Contains(x)
                            && UserRolesFilteringHelper.CheckDeviceTypeIdsAreAllowed(context, new[] { x }))
                        .ToHashSet();

                    // Classifies each report with the same mixed, all-disallowed or all-allowed
                    // rules as the group pass.
                    foreach (var mappingKvp in mapping)
                    {
                        var allowedDeviceTypesNotFound = false;
                        var allowedDeviceTypesButFound = false;

                        foreach (var deviceTypeId in mappingKvp.Value)
                        {
                            if (allowedDeviceTypes.Contains(deviceTypeId))
                            {
                                allowedDeviceTypesButFound = true;
                            }
                            else
                            {
                                allowedDeviceTypesNotFound = true;
                            }

                            if (allowedDeviceTypesNotFound && allowedDeviceTypesButFound)
                            {
                                break;
                            }
                        }

                        if (allowedDeviceTypesNotFound && allowedDeviceTypesButFound)
                        {
                            partiallyRestrictedIds.Add(mappingKvp.Key);
                            restrictedIds.Remove(mappingKvp.Key);
                        }
                        else if (allowedDeviceTypesNotFound && !partiallyRestrictedIds.Contains(mappingKvp.Key))
                        {
                            restrictedIds.Add(mappingKvp.Key);
                        }
                    }
                }
            }

            // Runs last, so the partial and restricted marks it sets are the ones returned.
            async ValueTask ApplyDeviceRestrictionsAsync()
            {
                // The returned query is discarded; the flag alone decides whether device filtering
                // applies.
                UserRolesFilteringHelper.GetAllowedDevicesAsQuery(context, out var filterEnabled);
                if (filterEnabled)
                {
                    var allReportIdDevices = await SavedReportQueryDatabaseService.GetAllReportQueryDeviceIdsAsync(context, cancellationToken);

                    var mapping = new Dictionary<int, HashSet<int>>();
                    var allDeviceIdsInReports = new HashSet<int>();

                    foreach (var row in allReportIdDevices)
                    {
                        if (!mapping.TryGetValue(row.SavedReportQueryId, out var devicesForReport))
                        {
                            devicesForReport = new HashSet<int>();
                            mapping.Add(row.SavedReportQueryId, devicesForReport);
                        }

                        devicesForReport.Add(row.DeviceId);
                        allDeviceIdsInReports.Add(row.DeviceId);
                    }

                    // Asked once for all distinct device ids across reports; any id not returned
                    // counts as disallowed.
                    var allowedDeviceIds = UserRolesFilteringHelper.FilterDeviceIdsAllowedForUser(context, allDeviceIdsInReports).ToHashSet();

                    foreach (var mappingKvp in mapping)
                    {
                        var allowedDevicesNotFound = false;
                        var allowedDevicesButFound = false;

                        foreach (var deviceId in mappingKvp.Value)
                        {
                            if (allowedDeviceIds.Contains(deviceId))
                            {
                                allowedDevicesButFound = true;
                            }
                            else
                            {
                                allowedDevicesNotFound = true;
                            }

                            if (allowedDevicesNotFound && allowedDevicesButFound)
                            {
                                break;
                            }
                        }

                        // A report mixed here becomes partial even if an earlier pass marked it
                        // restricted.
                        if (allowedDevicesNotFound && allowedDevicesButFound)
                        {
                            partiallyRestrictedIds.Add(mappingKvp.Key);
                            restrictedIds.Remove(mappingKvp.Key);
                        }
                        else if (allowedDevicesNotFound && !partiallyRestrictedIds.Contains(mappingKvp.Key))
                        {
                            restrictedIds.Add(mappingKvp.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overload that checks the device, group and type ids stored on a saved report view.
        /// </summary>
        public bool CheckReportPermissions(ApplicationDbContext context, SavedReportQueryView report)
        {
            return CheckReportPermissions(
                context,
                report.DeviceIds,
                report.GroupIds,
                report.DeviceTypeIds);
        }

        /// <summary>
        /// Returns false as soon as one non-empty list fails its helper check, testing devices,
        /// then groups, then types. A null or empty list is skipped, so a report whose three lists
        /// are all null or empty is permitted. Unlike the async passes, a single disallowed id
        /// rejects the whole report, with no partial outcome.
        /// </summary>
        public bool CheckReportPermissions(
            ApplicationDbContext context,
            IReadOnlyList<int> deviceIds,
            IReadOnlyList<int> groupIds,
            IReadOnlyList<int> deviceTypeIds)
        {
            // Each list is checked as a whole in one helper call.
            if (deviceIds is { Count: > 0 } && !UserRolesFilteringHelper.CheckDeviceIdsAreAllowed(context, deviceIds))
            {
                return false;
            }

            if (groupIds is { Count: > 0 } && !UserRolesFilteringHelper.CheckDeviceGroupIdsAreAllowed(context, groupIds))
            {
                return false;
            }

            if (deviceTypeIds is { Count: > 0 } && !UserRolesFilteringHelper.CheckDeviceTypeIdsAreAllowed(context, deviceTypeIds))
            {
                return false;
            }

            return true;
        }
    }
}
