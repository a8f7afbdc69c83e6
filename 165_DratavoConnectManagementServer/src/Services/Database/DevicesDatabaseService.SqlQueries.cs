/*
 * Builds and runs SqExpress queries for device listings, a compliance report and chart aggregates,
 * and maps the rows back to devices, report rows or counts. Public methods turn caller filters
 * into DeviceDataQueryBuilder filter records: a legacy "key~value" string, a JSON search DTO, a
 * FilterExBoolBase tree or a DeviceListFilter. They then pass the built ExprSelectOffsetFetch to
 * one of the Execute helpers or run it directly. Each execution opens its own SqExpress database
 * from the EF context and disposes it when the method ends. The group-by aggregates share one fold
 * that subtracts each bucket's count from the query's overall total and appends the leftover as an
 * extra bucket.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.QueryBuilders;
using SqExpress.QueryBuilders.Select;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Functions.Known;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Value;
using SqExpress.SqlExport;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Text.Json;
using SqExpress.Syntax.Type;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Device = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.Device;
using Array = System.Array;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    public partial class DevicesDatabaseService
    {
        /// <summary>
        /// Maps a sort key, ignoring case, to an ORDER BY on one of the compliance query's output
        /// aliases. Any key other than the three known ones falls back to DeviceName, so the paged
        /// query always gets an ORDER BY, which T-SQL requires for OFFSET/FETCH.
        /// </summary>
        internal static SqExpress.Syntax.Select.ExprOrderBy GetOrderBy(string sortProperty, bool asc) =>
            sortProperty.ToLower() switch
            {
                "editdate" => asc
                    ? SqQueryBuilder.Asc(SqQueryBuilder.Column("EditDate"))
                    : SqQueryBuilder.Desc(SqQueryBuilder.Column("EditDate")),
                "rulename" => asc
                    ? SqQueryBuilder.Asc(SqQueryBuilder.Column("RuleName"))
                    : SqQueryBuilder.Desc(SqQueryBuilder.Column("RuleName")),
                "devicename" => asc
                    ? SqQueryBuilder.Asc(SqQueryBuilder.Column("DeviceName"))
                    : SqQueryBuilder.Desc(SqQueryBuilder.Column("DeviceName")),
                _ => asc
                    ? SqQueryBuilder.Asc(SqQueryBuilder.Column("DeviceName"))
                    : SqQueryBuilder.Desc(SqQueryBuilder.Column("DeviceName")),
            };

        /// <summary>
        /// CTE over status history rows with ComplianceStatus 2 that belong to non-deleted devices.
        /// It numbers each device's rows newest EditDate first, so RN = 1 marks that device's
        /// latest such row. userId and groupIds must be set before the query is generated, because
        /// CreateQuery reads them to add permission and group filters.
        /// </summary>
        private class CteRankedStatus2 : CteBase
        {
            public readonly Int32CustomColumn Id;
            public readonly Int32CustomColumn DeviceId;
            public readonly Int32CustomColumn RuleId;
            public readonly DateTimeOffsetCustomColumn EditDate;
            public readonly NullableInt32CustomColumn ComplianceStatus;
            /// <summary>
            /// The outer query keeps only rows where this is 1.
            /// </summary>
            public readonly Int32CustomColumn RN;

            /// <summary>
            /// When null, permission filtering is skipped; the caller sets it from the
            /// permission-filter user id.
            /// </summary>
            public int? userId;
            /// <summary>
            /// Read with Any() in CreateQuery, so it must not be null; an empty array skips the
            /// group joins. A device matches when a closure row links its group to one of these ids
            /// as ParentId.
            /// </summary>
            public int[] groupIds;

            public CteRankedStatus2(Alias alias = default) : base("CteRankedStatus2", alias)
            {
                Id = base.CreateInt32Column("Id");
                DeviceId = base.CreateInt32Column("DeviceId");
                RuleId = base.CreateInt32Column("RuleId");
                EditDate = base.CreateDateTimeOffsetColumn("EditDate");
                ComplianceStatus = base.CreateNullableInt32Column("ComplianceStatus");
                RN = base.CreateInt32Column("RN");
            }

            public override IExprSubQuery CreateQuery()
            {
                var table1 = AllTables.GetDeviceStatusFlagHistories("DSFH");
                var table0 = AllTables.GetDevices("D");
                var table2 = AllTables.GetDeviceInDeviceGroups("DIDG");
                var table3 = AllTables.GetDeviceGroupClosure("DIDGC");

                // ROW_NUMBER is evaluated after the WHERE built below, so the numbering covers
                // only status-2 rows of permitted devices. With the group joins, a device in
                // several matching groups yields several rows, but they share one partition, so RN
                // = 1 still keeps exactly one row per device.
                var queryBuilderJoin = SqQueryBuilder
                    .Select(table1.Id, table1.DeviceId, table1.RuleId, table1.EditDate, table1.ComplianceStatus,
                    SqQueryBuilder.RowNumber()
                        .OverPartitionBy(table1.DeviceId)
                        .OverOrderBy(SqQueryBuilder.Desc(table1.EditDate))
                        .As("rn"))
                    .From(table1)
                    .InnerJoin(table0, table0.Id == table1.DeviceId);

                // Base predicate; the optional permission and group conditions below are ANDed
                // onto it.
                ExprBoolean whereQueryBuilder = table1.ComplianceStatus == 2
                    & table0.Deleted == 0;

                // The EXISTS keeps a device only if at least one of the user's security roles
                // passes the role predicate for the device's id and device type.
                if (userId.HasValue)
                {
                    var allowedDevicesQueryBySecRole = new UserAllRolesQuery(userId.Value);
                    whereQueryBuilder &= SqQueryBuilder
                        .Exists(SqQueryBuilder.SelectOne()
                        .From(allowedDevicesQueryBySecRole)
                        .Where(DeviceDataQueryBuilder.GetAllowedDevicesQueryPredicateBySecRole(allowedDevicesQueryBySecRole.SecurityRoleId, table0.Id, table0.DeviceTypeId)));
                }

                // The group tables are joined only when filtering by group, so an unfiltered query
                // does not multiply rows per membership.
                if (groupIds.Any())
                {
                    queryBuilderJoin = queryBuilderJoin
                    .InnerJoin(table2, table2.DeviceId == table0.Id)
                    .InnerJoin(table3, table3.Id == table2.DeviceGroupId);

                    whereQueryBuilder &= table3.ParentId.In(groupIds);
                }

                return queryBuilderJoin
                .Where(whereQueryBuilder)
                .Done();
            }
        }

        /// <summary>
        /// Gives, per device, the latest EditDate among history rows with ComplianceStatus 0.
        /// Devices with no such row are absent, and the outer LEFT JOIN turns that absence into a
        /// null LatestEditDate.
        /// </summary>
        private class CteMostRecentStatus0 : CteBase
        {

            public readonly Int32CustomColumn Deviceid;
            public readonly DateTimeOffsetCustomColumn LatestEditDate;

            public CteMostRecentStatus0(Alias alias = default) : base("CteMostRecentStatus0", alias)
            {
                Deviceid = base.CreateInt32Column("Deviceid");
                LatestEditDate = base.CreateDateTimeOffsetColumn("LatestEditDate");
            }

            public override IExprSubQuery CreateQuery()
            {
                var table2 = AllTables.GetDeviceStatusFlagHistories("DSFH");


                return SqQueryBuilder
                    .Select(table2.DeviceId,
                        SqQueryBuilder.Max(table2.EditDate).As(LatestEditDate))
                    .From(table2)
                    .Where(table2.ComplianceStatus == 0)
                    .GroupBy(table2.DeviceId)
                    .Done();
            }
        }

        /// <summary>
        /// Lists, per device, its newest status-2 history entry when that entry is later than every
        /// status-0 entry, together with device and rule names. Example: status-2 rows at 10:00 and
        /// 12:00 with a status-0 row at 11:00 keep the 12:00 row; with the status-0 row at 13:00
        /// instead, the device drops out. Results are sorted by the requested column and paged with
        /// Skip and Take.
        /// </summary>
        public async Task<PaginatedItems<ComplianceInfoResultView>> GetDeviceComplianceInfoAsync(
            ApplicationDbContext context, ComplianceInfoQueryView query)
        {
            await using var db = context.CreateSqDatabase();
            var tDevice = AllTables.GetDevices("D");
            var tRule = AllTables.GetRules("R");
            var tCteRankedStatus = new CteRankedStatus2
            {
                userId = UserRolesFilteringHelper.PermissionFilterUserId,
                groupIds = query.GroupIds
            };
            var tCteMostRecentStatus = new CteMostRecentStatus0();

            // Rule is LEFT JOINed, so RuleName and RuleId read as null when no rule row matches.
            // Device is INNER JOINed only to supply its name, and the CTE already restricts rows
            // to non-deleted devices.
            var queryBuilder = SqQueryBuilder
                .Select(tDevice.Name.As("DeviceName"),
                    tDevice.Id.As("DeviceId"),
                    tRule.Name.As("RuleName"),
                    tRule.Id.As("RuleId"),
                    tCteRankedStatus.EditDate,
                    tCteRankedStatus.ComplianceStatus)
                .From(tCteRankedStatus)
                .LeftJoin(tCteMostRecentStatus,
                    tCteRankedStatus.DeviceId == tCteMostRecentStatus.Deviceid)
                .InnerJoin(tDevice, tDevice.Id == tCteRankedStatus.DeviceId)
                .LeftJoin(tRule, tRule.Id == tCteRankedStatus.RuleId)
                .Where((tCteRankedStatus.RN == 1) &
                    (SqQueryBuilder.IsNull(tCteMostRecentStatus.LatestEditDate) |
                     (tCteRankedStatus.EditDate > tCteMostRecentStatus.LatestEditDate)));

            // The known sort keys match the output aliases DeviceName, RuleName and EditDate from
            // the select list above.
            var orderByExpression = GetOrderBy(query.SortProperty, query.SortAsc);

            var pagedQuery = queryBuilder.OrderBy(orderByExpression).OffsetFetch(query.Skip, query.Take);

            // Logs the generated T-SQL at debug level before the query runs.
            Log.Debug(pagedQuery.ToSql(TSqlExporter.Default));

            // QueryPage returns the page rows together with a total; EditDate is read as non-null
            // because the CTE column is non-nullable.
            var deviceList = await pagedQuery.QueryPage(db,
                    recordReader => new ComplianceInfoResultView
                    {
                        DeviceName = recordReader.GetNullableString("DeviceName"),
                        DeviceId = recordReader.GetNullableInt32("DeviceId"),
                        RuleName = recordReader.GetNullableString("RuleName"),
                        RuleId = recordReader.GetNullableInt32("RuleId"),
                        NonCompliantDate = recordReader.GetDateTimeOffset("EditDate")
                    });

            // Wraps the page items and the total in the service's pagination type.
            return new PaginatedItems<ComplianceInfoResultView>
            {
                Items = (IList<ComplianceInfoResultView>)deviceList.Items,
                TotalCount = deviceList.Total
            };
        }

        /// <summary>
        /// Pages devices that match a search string, the given group and device type ids, and the
        /// current user's permissions. The search string is either a JSON DevicesSearchQueryDto or
        /// "key~value" text (see ExtractSearchQuery). An empty group list is passed as
        /// includeDevicesWithoutGroup. take == 0 returns only the count, with an empty list.
        /// </summary>
        public async ValueTask<(List<IDevice>, int)> GetPaginatedDevicesFromRawSqlData(ApplicationDbContext context,
            bool approved, bool? includeDeleted,
            string searchQuery,
            int[] groupIds,
            bool includeSubGroups,
            int[] deviceTypeIds,
            string sortByField,
            bool sortAsc,
            int skip, int? take, CancellationToken cancellationToken = default)
        {
            // Null id arrays become empty here because their Length is read below.
            deviceTypeIds ??= [];
            groupIds ??= [];

            // Map SortProperties: status sorts by last compliance status... but show current status
            var sortFields = sortByField == "status" ? [ "complianceStatus", sortByField ] : new[] { sortByField } ;

            // Builds the filtered, sorted, paged SELECT and also returns a reader that maps each
            // row to a Device.
            var query = DeviceDataQueryBuilder.GetQuery(new DeviceDataQueryBuilder.FilterData(
                    approved, includeDeleted,
                    searchQuery: ExtractSearchQuery(searchQuery)?.Expressions,
                    groupIds: groupIds, includeSubGroups: includeSubGroups,
                    deviceTypeIds: deviceTypeIds,
                    includeSubTypes: deviceTypeIds.Length != 0 &&
                                             (deviceTypeIds == null || deviceTypeIds.Length == 0),
                    UserRolesFilteringHelper.PermissionFilterUserId, groupIds.Length == 0, null),
                    sortFields,
                    sortAsc, skip, take,
                DevicePropertyTypeResolver, out var reader);
            // take == 0 makes ExecuteDeviceRawQuery stop after the count and skip the page query.
            var (devices, count) = await ExecuteDeviceRawQuery(context, take == 0, query, reader, cancellationToken);
            return (devices.ToList<IDevice>(), count);
        }
        
        
        /// <summary>
        /// Uses the same filter-tree query as PrepareDeviceQuery, but also returns the device type
        /// ids present among all matches, not just the page. take == 0 runs only a COUNT and
        /// returns empty device and type lists.
        /// </summary>
        public async Task<IDevicesDatabaseService.DeviceRangeWithTypes> GetPaginatedDevicesFromRawSqlDataAsync(ApplicationDbContext context,
            bool approved, bool? includeDeleted,
            FilterExBoolBase searchQuery,
            int[] groupIds,
            bool includeSubGroups,
            int[] deviceTypeIds,
            string sortByField,
            bool sortAsc,
            int skip, int? take, CancellationToken cancellationToken = default)
        {
            var query = PrepareDeviceQuery(approved, includeDeleted, searchQuery, groupIds, includeSubGroups,
                deviceTypeIds, sortByField, sortAsc, skip, take, out var reader);
            
            if (take == 0) // just count - avoid pulling devices
            {
                var cnt = await ExecuteDeviceCountRawQueryAsync(context, query, cancellationToken);
                return new IDevicesDatabaseService.DeviceRangeWithTypes([], cnt, []);
            }
			
            return await ExecuteDeviceRangeWithTypesRawQueryAsync(context, query, reader, cancellationToken);
        }
        
        /// <summary>
        /// Streams matching devices one row at a time. Only query.SelectQuery is executed, so the
        /// skip and take given to PrepareDeviceQuery do not cut the stream. The database stays open
        /// until enumeration ends or is cancelled.
        /// </summary>
        public async IAsyncEnumerable<IDevice> GetDevicesStreamFromRawSqlData(
            ApplicationDbContext context,
            bool approved,
            bool? includeDeleted,
            FilterExBoolBase searchQuery,
            IReadOnlyList<int> groupIds,
            bool includeSubGroups,
            IReadOnlyList<int> deviceTypeIds,
            string sortByField,
            bool sortAsc,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var query = PrepareDeviceQuery(approved, includeDeleted, searchQuery, groupIds, includeSubGroups,
                deviceTypeIds, sortByField, sortAsc, skip: 0, take: 0, out var reader);
            
            await using var db = context.CreateSqDatabase();
            // Rows are read lazily; each record is mapped by the builder's reader before the next
            // one is fetched.
            await foreach (var recordReader in db.Query(query.SelectQuery, cancellationToken))
            {
                yield return reader(recordReader);
            }

        }

        /// <summary>
        /// Shared builder for the filter-tree variants. It normalizes null id lists, maps the
        /// "status" sort to two keys, and passes ExpandSearchKeyWithSynonyms so the builder can
        /// widen keys containing '#'. It returns the row reader through the out parameter. Whether
        /// the group list is empty is passed in the slot commented isEmptyGroup.
        /// </summary>
        private ExprSelectOffsetFetch PrepareDeviceQuery(
            bool approved,
            bool? includeDeleted,
            FilterExBoolBase searchQuery,
            IReadOnlyList<int> groupIds,
            bool includeSubGroups,
            IReadOnlyList<int> deviceTypeIds,
            string sortByField,
            bool sortAsc,
            int skip, int? take,
            out Func<ISqDataRecordReader, Device> reader)
        {
            groupIds ??= [];
            deviceTypeIds ??= [];

            // Map SortProperties: status sorts by last compliance status... but show current status
            var sortFields = sortByField == "status" ? [ "complianceStatus", sortByField ] : new[] { sortByField };

            return DeviceDataQueryBuilder.GetQuery(new DeviceDataQueryBuilder.FilterQueryTreeData(
                approved, includeDeleted,
                searchQuery,
                groupIds, includeSubGroups,
                deviceTypeIds,
                deviceTypeIds.Count > 0 && (deviceTypeIds == null || deviceTypeIds.Count == 0),
                UserRolesFilteringHelper.PermissionFilterUserId, groupIds.Count == 0 /*isEmptyGroup*/, null),
                sortFields,
                sortAsc, skip, take,
                ExpandSearchKeyWithSynonyms,
                DevicePropertyTypeResolver,
                out reader);
        }

        /// <summary>
        /// Legacy listing used by the unapproved and deleted device lists. It parses a "key~value"
        /// search into one Contains expression over every matching property id and maps the sort
        /// key to property ids. Instead of passing a permission user id, it restricts device types
        /// to those the user may see.
        /// </summary>
        public async ValueTask<PaginatedItems<IDevice>> GetPaginatedDevicesFromRawSqlData(ApplicationDbContext context,
            bool? approved, bool? deleted, string query, string sortProperty, bool sortAsc, int skip, int take)
        {
            // propertyKeys comes back null when the query lacks a usable key and value; in that
            // case the search key below is also null.
            ParseSearchQuery(query, out var propertyKeys, out var propertyValue, out var searchKeyForNonDeviceProperty);
            // With isSort true, an unknown sort key is used directly as a property id; a known
            // alias expands to all property ids of its semantic type.
            GetDeviceStatePropertiesForSortAndSearch(sortProperty, true, out var sortProperties, out _);

            // A key that is not one of the four semantic aliases comes back here instead of in
            // propertyKeys. Example: "name~abc" leaves propertyKeys empty and this value "name",
            // so the search becomes a Contains of "abc" on name.
            if (!string.IsNullOrEmpty(searchKeyForNonDeviceProperty))
            {
                propertyKeys.Add(searchKeyForNonDeviceProperty);
            }

            // With no keys the search is null, so there is no search condition. Otherwise a single
            // expression lists every key to try in FieldNameSynonyms, all matched against the same
            // value.
            var searchExpressions = propertyKeys == null || propertyKeys.Count <= 0
                ? null
                : new List<DeviceSearchQueryExpression>
                {
                    new DeviceSearchQueryExpression
                    {
                        FieldNameSynonyms = propertyKeys,
                        Operation = DeviceFilterOperation.Contains,
                        Value = propertyValue,
                        ValueType = DeviceFieldValueType.String
                    }
                };

            // When the user has allowed device types, they become the type filter and also set
            // includeSubTypes; null or empty means no type restriction. The user id slot is null
            // and devices without a group are not included.
            var allowedDeviceTypeIds = UserRolesFilteringHelper.GetDeviceTypesIdsAllowedForUser(context, null);
            var hasAllowedDeviceTypeIds = allowedDeviceTypeIds != null && allowedDeviceTypeIds.Count > 0;

            var deviceQuery = DeviceDataQueryBuilder.GetQuery(new DeviceDataQueryBuilder.FilterData(
                    approved, deleted, searchExpressions, null, false,
                    hasAllowedDeviceTypeIds ? allowedDeviceTypeIds : null,
                    hasAllowedDeviceTypeIds, null, false, null),
                sortProperties,
                sortAsc, skip, take,
                DevicePropertyTypeResolver, out var reader);

            // take == 0 returns only the total, with an empty list.
            var (devices, totalCount) = await ExecuteDeviceRawQuery(context, take == 0, deviceQuery, reader);

            return new PaginatedItems<IDevice>
            {
                Items = devices.ToList<IDevice>(),
                TotalCount = totalCount
            };
        }


        /// <summary>
        /// Runs two statements on one connection. The first is a COUNT(1) over the unpaged select,
        /// keeping FROM and WHERE but replacing the select list; the second is the paged query.
        /// Example: 250 matches with skip 200 and take 100 give count 250 and 50 devices.
        /// SelectQuery must be a plain query specification, otherwise the cast throws.
        /// </summary>
        private static async ValueTask<(List<Device> Devices, int Total)> ExecuteDeviceRawQuery(
            ApplicationDbContext context, bool countOnly,
            ExprSelectOffsetFetch query, Func<ISqDataRecordReader, Device> reader, CancellationToken cancellationToken = default)
        {
            await using var database = context.CreateSqDatabase();

            var count = (int)await ((ExprQuerySpecification)query.SelectQuery).WithSelectList(SqQueryBuilder.Count(1))
                .QueryScalar(database, cancellationToken);

            // Count-only callers get an empty list and never run the page query.
            if (countOnly)
                return (new List<Device>(0), count);

            var devices = await query
                .QueryList(database, reader, cancellationToken);
            
            return (devices, count);
        }

        /// <summary>
        /// Fetches the page first. It then reuses the same FROM and WHERE grouped by DeviceTypeId
        /// with COUNT(*), sums the group counts for the total and collects each non-null type id.
        /// Example: groups (3, 5), (7, 2) and (null, 1) give a total of 8 and types [3, 7].
        /// </summary>
        private static async Task<IDevicesDatabaseService.DeviceRangeWithTypes> ExecuteDeviceRangeWithTypesRawQueryAsync(
            ApplicationDbContext context,
            ExprSelectOffsetFetch query, Func<ISqDataRecordReader, Device> reader, CancellationToken cancellationToken = default)
        {
            await using var database = context.CreateSqDatabase();

            var devices = (await query.QueryList(database, r => reader(r), cancellationToken)).Cast<IDevice>().ToList();
            // An empty first page means nothing matches, so the grouping query is skipped. An
            // empty later page can still have matches before the offset, so the count still runs
            // in that case.
            if (devices.Count == 0 && query.OrderBy.OffsetFetch.Offset.Value == 0)
            {
                return new IDevicesDatabaseService.DeviceRangeWithTypes(devices, 0, []);
            }

            var selectQuerySpecification = (ExprQuerySpecification)query.SelectQuery;

            // Finds the devices table instance already used in the FROM tree, so the grouping
            // refers to the same alias as the joins and filters.
            var tDevices = selectQuerySpecification.From.SyntaxTree().FirstOrDefault<TblDevices>(null);

            // Hotfix timeout on db contention: only need count - limit the return data
            selectQuerySpecification = selectQuerySpecification.WithSelectList(tDevices.DeviceTypeId, SqQueryBuilder.CountOne().As("Count")).WithGroupBy([tDevices.DeviceTypeId]);

            int totalCount = 0;
            var deviceTypeIds = new List<int>();

            await foreach (var recordReader in selectQuerySpecification.Query(database, cancellationToken))
            {
                totalCount += recordReader.GetInt32("Count");
                var deviceTypeId = tDevices.DeviceTypeId.Read(recordReader);
                // A null type group still adds to totalCount but adds nothing to the type list.
                if (deviceTypeId.HasValue)
                    deviceTypeIds.Add(deviceTypeId.Value);
            }

            return new IDevicesDatabaseService.DeviceRangeWithTypes(devices, totalCount, deviceTypeIds);
        }

        /// <summary>
        /// Count-only path: keeps the same FROM and WHERE with COUNT(*) and no paging.
        /// </summary>
        private static async Task<int> ExecuteDeviceCountRawQueryAsync(
            ApplicationDbContext context,
            ExprSelectOffsetFetch query, CancellationToken cancellationToken = default)
        {
            var countQuery = ((ExprQuerySpecification)query.SelectQuery).WithSelectList(SqQueryBuilder.CountOne());

            await using var database = context.CreateSqDatabase();
            return (int)await countQuery.QueryScalar(database, cancellationToken);
        }

         
        /// <summary>
        /// Device ids come from the device cache by property ids. The total is their count before
        /// take and before permission filtering, so the list can hold fewer than take devices while
        /// total stays larger.
        /// </summary>
        public async Task<ValueTuple<int, List<IDevice>>> FetchDevicesByStoredPropertyIds(ApplicationDbContext context, List<string> propertyIds, int? take)
        {
            var deviceIds = CacheManager.GetCacheManagerDevice().GetDeviceIdsUsingProperties(propertyIds);

            var total = deviceIds.Count;
            if(take.HasValue)
                deviceIds =  deviceIds.Take(take.Value).ToList();

            // deviceIds is captured in the expression, so EF turns Contains into an IN filter on
            // Id.
            var query = context.Devices
                .Where(x => deviceIds.Contains(x.Id));

            var devices = UserRolesFilteringHelper.FilterDevicesAllowedForUser(context, query);
            return (total, devices);
        }
        
        /// <summary>
        /// Returns membership rows, with their groups loaded, for the given devices. If either
        /// device or group permission filtering applies, a row is kept only when both its device
        /// and its group are allowed; otherwise every membership of the ids is returned.
        /// </summary>
        public ICollection<DeviceInDeviceGroup> GetDeviceInDeviceGroups(
            ApplicationDbContext context,
            IReadOnlyCollection<int> deviceIds)
        {
            if (deviceIds == null || deviceIds.Count < 0)
            {
                return Array.Empty<DeviceInDeviceGroup>();
            }

            // The out flags report whether each allowed-set query actually restricts anything for
            // this user.
            var allowedDevicesQuery = UserRolesFilteringHelper.GetAllowedDevicesAsQuery(context,
                out var isFilteringByDevice);
            var allowedDeviceGroupsQuery = UserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery(context,
                out var deviceGroupsFiltered);

            if (isFilteringByDevice || deviceGroupsFiltered)
            {
                return context.DeviceInDeviceGroups.Include(x => x.DeviceGroup).Where(dInG =>
                    deviceIds.Contains(dInG.DeviceId) &&
                    allowedDevicesQuery.Any(ad => ad.Id == dInG.DeviceId) &&
                    allowedDeviceGroupsQuery.Any(ag => ag.Id == dInG.DeviceGroupId)).ToList();
            }

            return context.DeviceInDeviceGroups.Include(x => x.DeviceGroup)
                .Where(x => deviceIds.Contains(x.DeviceId)).ToList();
        }

        /// <summary>
        /// Counts devices in buckets keyed by date difference from now in timeInterval units, for
        /// at most take buckets. The builder's reader yields (key, count, overall total) per row.
        /// The fold subtracts each count from the total, and whatever is left is appended under key
        /// -1. Example: total 10 with buckets (0, 4) and (1, 3) leaves 3, giving [(0, 4), (1, 3),
        /// (-1, 3)].
        /// </summary>
        public async Task<List<(int, int)>> GetStatePropertyGroupByDateDiffAsync(ApplicationDbContext context,
            string propertyId, DateAddDatePart timeInterval, DateTimeOffset now, int take,
            DeviceListFilter deviceFilter, CancellationToken cancellationToken)
        {
            var filterData = ToFilterData(deviceFilter);
            var query = DeviceDataQueryBuilder.GetStatePropertyGroupByDateDiff(propertyId, now, timeInterval, take,
                filterData, ExpandSearchKeyWithSynonyms, out var reader);

            await using var database = context.CreateSqDatabase();

            // The accumulator's rest starts as null, so the first row seeds it from its total;
            // later rows subtract from the running rest.
            var (remaining, items) = await query.Query(database,
                    ((int?)null, new List<(int, int)>()),
                    (acc, r) =>
                    {
                        var (key, count, total) = reader(r);
                        int? rest = (acc.Item1 ?? total) - count;
                        acc.Item2.Add((key, count));
                        return (rest, acc.Item2);
                    }, cancellationToken)
                .ConfigureAwait(false);

            // There is no leftover bucket when no rows came back (remaining stays null) or when
            // the returned buckets already account for the whole total.
            if (remaining.HasValue && remaining.Value > 0)
            {
                items.Add((-1, remaining.Value));
            }

            return items;
        }

        /// <summary>
        /// Counts devices per value of a state property for at most take values. It uses the same
        /// remainder fold as above, but the leftover bucket's key is null instead of -1.
        /// </summary>
        public async Task<List<(string, int)>> GetStatePropertyGroupByCountAsync(ApplicationDbContext context,
            string propertyId, DeviceListFilter deviceFilter, int take, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var filterData = ToFilterData(deviceFilter);
            var query = DeviceDataQueryBuilder.GetStatePropertyGroupByCount(propertyId, filterData, take,
                ExpandSearchKeyWithSynonyms, out var reader);

            using var database = context.CreateSqDatabase();

            var (remaining, items) = await query.Query(database,
                    ((int?)null, new List<(string, int)>()),
                    (acc, r) =>
                    {
                        var (key, count, total) = reader(r);
                        int? rest = (acc.Item1 ?? total) - count;
                        acc.Item2.Add((key, count));
                        return (rest, acc.Item2);
                    }, cancellationToken)
                .ConfigureAwait(false);

            if (remaining.HasValue && remaining.Value > 0)
            {
                items.Add((null, remaining.Value));
            }

            return items;
        }

        /// <summary>
        /// Builds a histogram of a decimal state property from start, bucket width step and take
        /// buckets, and passes DECIMAL(38, 0) as the SQL type to the builder. The query returns a
        /// single row whose first take columns are the bucket counts.
        /// </summary>
        public async Task<List<int>> GetDecimalStatePropertyDistributionAsync(ApplicationDbContext context,
            string propertyId, DeviceListFilter deviceFilter, int take, decimal start, decimal step,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var filterData = ToFilterData(deviceFilter);
            var query = DeviceDataQueryBuilder.GetDecimalStatePropertyDistribution(propertyId, filterData, take,
                start, step, SqQueryBuilder.SqlType.Decimal(new DecimalPrecisionScale(38, 0)),
                ExpandSearchKeyWithSynonyms);

            using var database = context.CreateSqDatabase();

            return await query.Query(database, new List<int>(), (acc, r) =>
            {
                // A second row is not expected from this query shape, so the fold throws rather
                // than appending more counts.
                if (acc.Count > 0)
                {
                    throw new Exception("Just a single row was expected");
                }

                for (var i = 0; i < take; i++)
                {
                    // Columns are read by position as Int32; a row with fewer than take columns
                    // throws.
                    acc.Add(((System.Data.IDataRecord)r).GetInt32(i));
                }

                return acc;
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Same single-row histogram as the decimal version, but with double bounds and the SQL
        /// double type; the counts are still read as Int32 by position.
        /// </summary>
        public async Task<List<int>> GetDoubleStatePropertyDistributionAsync(ApplicationDbContext context,
            string propertyId, DeviceListFilter deviceFilter, int take, double start, double step,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var filterData = ToFilterData(deviceFilter);
            var query = DeviceDataQueryBuilder.GetDoubleStatePropertyDistribution(propertyId, filterData, take,
                start, step, SqQueryBuilder.SqlType.Double, ExpandSearchKeyWithSynonyms);

            using var database = context.CreateSqDatabase();

            return await query.Query(database, new List<int>(), (acc, r) =>
            {
                if (acc.Count > 0)
                {
                    throw new Exception("Just a single row was expected");
                }

                for (var i = 0; i < take; i++)
                {
                    acc.Add(((System.Data.IDataRecord)r).GetInt32(i));
                }

                return acc;
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the one row produced by the builder's stat query, converted by its reader into a
        /// four-value tuple. Single throws when zero rows or several rows come back.
        /// </summary>
        public async Task<(decimal, decimal, int, int)> GetDecimalStatePropertyStatAsync(ApplicationDbContext context,
            string propertyId, DeviceListFilter deviceFilter, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var filterData = ToFilterData(deviceFilter);
            var query = DeviceDataQueryBuilder.GetDecimalStatePropertyStat(propertyId, filterData,
                ExpandSearchKeyWithSynonyms, out var reader);

            using var database = context.CreateSqDatabase();

            return (await query.QueryList(database, reader, cancellationToken).ConfigureAwait(false)).Single();
        }

        /// <summary>
        /// Double counterpart of the decimal stat query, with the same single-row rule.
        /// </summary>
        public async Task<(double, double, int, int)> GetDoubleStatePropertyStatAsync(ApplicationDbContext context,
            string propertyId, DeviceListFilter deviceFilter, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var filterData = ToFilterData(deviceFilter);
            var query = DeviceDataQueryBuilder.GetDoubleStatePropertyStat(propertyId, filterData,
                ExpandSearchKeyWithSynonyms, out var reader);

            using var database = context.CreateSqDatabase();

            return (await query.QueryList(database, reader, cancellationToken).ConfigureAwait(false)).Single();
        }

        /// <summary>
        /// Counts devices grouped by the column chosen from the builder's primary tables,
        /// restricted by queryPredicate, with includeNull passed to the builder. It uses the same
        /// remainder fold, and the leftover goes under a null key.
        /// </summary>
        public async Task<List<(string, int)>> GetCountByPropertyAsync(ApplicationDbContext context,
            Func<DeviceDataQueryBuilder.PrimaryTables, TableColumn> groupByColumnProvider,
            Func<DeviceDataQueryBuilder.PrimaryTables, ExprBoolean> queryPredicate,
            bool includeNull, int take, DeviceListFilter deviceFilter,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var filterData = ToFilterData(deviceFilter);
            var query = DeviceDataQueryBuilder.GetQueryGroupBy(groupByColumnProvider, queryPredicate, take, includeNull,
                filterData, ExpandSearchKeyWithSynonyms, out var reader);

            using var database = context.CreateSqDatabase();

            var (remaining, items) = await query.Query(database,
                    ((int?)null, new List<(string, int)>()),
                    (acc, r) =>
                    {
                        var (key, count, total) = reader(r);
                        int? rest = (acc.Item1 ?? total) - count;
                        acc.Item2.Add((key, count));
                        return (rest, acc.Item2);
                    }, cancellationToken)
                .ConfigureAwait(false);

            if (remaining.HasValue && remaining.Value > 0)
            {
                items.Add((null, remaining.Value));
            }

            return items;
        }

        /// <summary>
        /// Groups by the date difference between a chosen column and now in timeInterval units; the
        /// leftover bucket gets key -1.
        /// </summary>
        public async Task<List<(int, int)>> GetCountByDateTimePropertyAsync(ApplicationDbContext context,
            Func<DeviceDataQueryBuilder.PrimaryTables, TableColumn> groupByColumnProvider,
            DateAddDatePart timeInterval, DateTimeOffset now, int take, DeviceListFilter deviceFilter,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var filterData = ToFilterData(deviceFilter);
            var query = DeviceDataQueryBuilder.GetQueryGroupByDateDiff(groupByColumnProvider, now, timeInterval, take,
                filterData, ExpandSearchKeyWithSynonyms, out var reader);

            using var database = context.CreateSqDatabase();

            var (remaining, items) = await query.Query(database,
                    ((int?)null, new List<(int, int)>()),
                    (acc, r) =>
                    {
                        var (key, count, total) = reader(r);
                        int? rest = (acc.Item1 ?? total) - count;
                        acc.Item2.Add((key, count));
                        return (rest, acc.Item2);
                    }, cancellationToken)
                .ConfigureAwait(false);

            if (remaining.HasValue && remaining.Value > 0)
            {
                items.Add((-1, remaining.Value));
            }

            return items;
        }

        /// <summary>
        /// Chart filters target approved, non-deleted devices for the current permission user, with
        /// the sub-type and devices-without-group flags off. The filter's query tree, groups, types
        /// and device ids pass through unchanged.
        /// </summary>
        private DeviceDataQueryBuilder.FilterQueryTreeData ToFilterData(DeviceListFilter deviceFilter) =>
            new DeviceDataQueryBuilder.FilterQueryTreeData(true, false, deviceFilter.Query, deviceFilter.GroupIds,
                deviceFilter.IncludeSubGroups, deviceFilter.DeviceTypeIds, false,
                UserRolesFilteringHelper.PermissionFilterUserId, false, deviceFilter.DeviceIds);

        /// <summary>
        /// All outputs stay null unless the query has both a key and a value. The key is then
        /// mapped by GetDeviceStatePropertiesForSortAndSearch: a semantic alias fills propertyKeys,
        /// and any other key comes back in searchKeyForNonDeviceProperty with propertyKeys empty.
        /// </summary>
        private void ParseSearchQuery(string query, out List<string> propertyKeys, out string propertyValue,
            out string searchKeyForNonDeviceProperty)
        {
            propertyValue = null;
            propertyKeys = null;
            searchKeyForNonDeviceProperty = null;

            if (string.IsNullOrWhiteSpace(query))
            {
                return;
            }

            ExtractQueryKeyAndValue(query, out var queryKey, out var queryValue);
            if (string.IsNullOrEmpty(queryKey) || string.IsNullOrEmpty(queryValue))
            {
                return;
            }

            propertyValue = queryValue.Replace("\"", "");
            GetDeviceStatePropertiesForSortAndSearch(queryKey, false, out propertyKeys, out searchKeyForNonDeviceProperty);
        }

        /// <summary>
        /// A key containing '#' expands to every property sharing its semantic type, falling back
        /// to the key alone when the lookup returns null. Any other key, including null, gives a
        /// one-item list.
        /// </summary>
        private List<string> ExpandSearchKeyWithSynonyms(string searchKey)
        {
            if (searchKey != null && searchKey.Contains("#"))
            {
                return DeviceTypesInMemoryService.FindAllPropertiesWithSameSemanticType(searchKey)
                       ?? new List<string> { searchKey };
            }

            return new List<string> { searchKey };
        }

        /// <summary>
        /// Tries the query as a JSON DevicesSearchQueryDto first: each expression's field is
        /// expanded only when ExpandWithSynonyms is set, and its value is trimmed. Otherwise it
        /// falls back to "key~value" text as one string Contains whose key always goes through
        /// synonym expansion. It never returns null; with no usable value the expression list is
        /// empty.
        /// </summary>
        private DevicesSearchQuery ExtractSearchQuery(string query)
        {
            if (TryDeserializeSearchQuery(query, out var searchQueryDto))
            {
                return new DevicesSearchQuery
                {
                    Expressions = searchQueryDto.Expressions.Select(expr => new DeviceSearchQueryExpression
                    {
                        FieldNameSynonyms = expr.ExpandWithSynonyms
                            ? ExpandSearchKeyWithSynonyms(expr.FieldName)
                            : new List<string> { expr.FieldName },
                        Operation = expr.Operation,
                        Value = expr.Value?.Trim(),
                        ValueType = expr.Type
                    }).ToList()
                };
            }

            // Reached for plain text and for anything that is not valid JSON of the DTO shape.
            ExtractQueryKeyAndValue(query, out var queryKey, out var queryValue);

            var searchQuery = new DevicesSearchQuery { Expressions = new List<DeviceSearchQueryExpression>() };
            if (queryValue != null)
            {
                searchQuery.Expressions.Add(new DeviceSearchQueryExpression
                {
                    FieldNameSynonyms = ExpandSearchKeyWithSynonyms(queryKey),
                    Operation = DeviceFilterOperation.Contains,
                    Value = queryValue,
                    ValueType = DeviceFieldValueType.String
                });
            }

            return searchQuery;
        }

        /// <summary>
        /// Any deserialization exception yields false, which sends plain "key~value" text to the
        /// fallback parser.
        /// </summary>
        private static bool TryDeserializeSearchQuery(string query, out DevicesSearchQueryDto result)
        {
            result = null;
            if (string.IsNullOrEmpty(query))
            {
                return false;
            }

            try
            {
                result = JsonSerializer.Deserialize<DevicesSearchQueryDto>(query, JsonSerializerUtilities.DefaultOptions);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Splits "key~value" on '~'; input with no '~' or with more than one leaves both outputs
        /// null. Quotes are stripped from the value. A key of "property" (any case) means the value
        /// is "name:value" and is split on ':' into the real key and value; only the first two
        /// parts are used. Example: property~"serial:AB_1" gives key "serial" and value "AB_1"
        /// before escaping.
        /// </summary>
        private void ExtractQueryKeyAndValue(string query, out string queryKey, out string queryValue)
        {
            queryValue = null;
            queryKey = null;

            if (!string.IsNullOrEmpty(query))
            {
                var queryParts = query.Split('~');
                if (queryParts.Length == 2)
                {
                    queryKey = queryParts[0]?.Trim();
                    queryValue = queryParts[1].Trim();
                    queryValue = queryValue.Replace("\"", "");

                    if (queryKey.ToLower().Equals("property"))
                    {
                        var propertyParts = queryValue.Split(':');
                        queryKey = propertyParts[0];
                        queryValue = propertyParts[1];
                    }
                }
            }

            // Escapes in four ordered steps, each bounded by the configured regex timeout. An
            // existing "[]" pair becomes "\[]", a lone "[" becomes "\[", a lone "]" becomes "\]",
            // and then "_" becomes "[_]". Example: "a[b]_c" becomes "a\[b\][_]c". The underscore
            // step runs last so the brackets it adds are not escaped by the earlier steps.
            if (!string.IsNullOrWhiteSpace(queryValue))
            {
                queryValue = Regex.Replace(queryValue, "[[]]", "\\[]", RegexOptions.None,
                    TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));
                queryValue = Regex.Replace(queryValue, "\\[(?!])", "\\[", RegexOptions.None,
                    TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));
                queryValue = Regex.Replace(queryValue, "(?<!\\[)]", "\\]", RegexOptions.None,
                    TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));
                queryValue = queryValue.Replace("_", "[_]");
            }
        }

        /// <summary>
        /// Four aliases (fqdn, ipaddress, macaddress, serialnumber, in any case) expand to all
        /// property ids of the matching semantic type. For any other key, sorting uses the key
        /// itself as the property id, while searching returns it in searchKeyForNonDeviceProperty
        /// and leaves propertyIds empty. Null or empty input gives an empty list.
        /// </summary>
        private void GetDeviceStatePropertiesForSortAndSearch(string sortSearchKey, bool isSort,
            out List<string> propertyIds, out string searchKeyForNonDeviceProperty)
        {
            propertyIds = new List<string>();
            searchKeyForNonDeviceProperty = null;

            if (string.IsNullOrEmpty(sortSearchKey))
            {
                return;
            }

            DataPointSemanticType semanticType;
            switch (sortSearchKey.ToLower())
            {
                case "fqdn":
                    semanticType = DataPointSemanticType.Fqdn;
                    break;
                case "ipaddress":
                    semanticType = DataPointSemanticType.IPv4;
                    break;
                case "macaddress":
                    semanticType = DataPointSemanticType.MacAddress;
                    break;
                case "serialnumber":
                    semanticType = DataPointSemanticType.SerialNumber;
                    break;
                default:
                    if (!isSort)
                    {
                        searchKeyForNonDeviceProperty = sortSearchKey;
                        return;
                    }

                    propertyIds.Add(sortSearchKey);
                    return;
            }

            // Replaces the empty list with every property id registered for the chosen semantic
            // type.
            propertyIds = DeviceTypesInMemoryService.GetPropertyIdsBySemanticType(semanticType).ToList();
        }

        /// <summary>
        /// Creates an SqExpress database on a new SqlConnection built from the main connection
        /// string, with commands created per SQL text and T-SQL as the export dialect.
        /// </summary>
        private static ISqDatabase GetDefaultConfiguredSqDatabase() =>
            new SqDatabase<SqlConnection>(
                new SqlConnection(MSParameterInfo.SqlConnectionStringMain.connectionStringUseable),
                (conn, sql) => new SqlCommand(sql, conn),
                TSqlExporter.Default,
                true);
    }
}
