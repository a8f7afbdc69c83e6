using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Definitions.DeviceProperties;
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.DataStructures.SqModels;
using Dratavo.IoT.ManagementServer.DataStructures.SqTables;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Services.Database.DeviceTypeClosure;
using Dratavo.IoT.ManagementServer.WebEntities;
using SqExpress;
using SqExpress.QueryBuilders.Case;
using SqExpress.QueryBuilders.Select;
using SqExpress.Syntax;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Functions;
using SqExpress.Syntax.Functions.Known;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Type;
using SqExpress.Syntax.Value;
using static SqExpress.SqQueryBuilder;

namespace Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders
{
    /// <summary>
    /// Devices
    /// </summary>
    public class DeviceDataQueryBuilder
    {
        public class FilterData //SearchQuery is the DeviceSearchQueryExpression
        {
            /// <summary>
            /// Stores every argument unchanged, with no validation; list arguments may be null or
            /// empty, and GetDevicesFilter treats both as "no condition" for that list.
            /// </summary>
            public FilterData(bool? approved, bool? deleted, IReadOnlyList<DeviceSearchQueryExpression> searchQuery, IReadOnlyList<int> groupIds, bool includeSubGroups, IReadOnlyList<int> deviceTypeIds, bool includeSubTypes, int? userIdForPermissionFiltering,
                bool includeDevicesWithoutGroup, IReadOnlyList<int> deviceIds)
            {
                SearchQuery = searchQuery;
                GroupIds = groupIds;
                IncludeSubGroups = includeSubGroups;
                Approved = approved;
                Deleted = deleted;
                DeviceTypeIds = deviceTypeIds;
                IncludeSubTypes = includeSubTypes;
                UserIdForPermissionFiltering = userIdForPermissionFiltering;
                IncludeDevicesWithoutGroup = includeDevicesWithoutGroup;
                DeviceIds = deviceIds;
            }

            /// <summary>
            /// Each item becomes one predicate that is AND-ed into the filter; items whose field
            /// maps to nothing, or whose value is empty, add no condition.
            /// </summary>
            public IReadOnlyList<DeviceSearchQueryExpression> SearchQuery { get; }

            /// <summary>
            /// Devices must belong to at least one of these groups; with IncludeSubGroups the match
            /// goes through the group closure so membership in a descendant group also counts.
            /// </summary>
            public IReadOnlyList<int> GroupIds { get; }
            
            public bool IncludeSubGroups { get; }

            /// <summary>
            /// Null adds no condition; true and false each restrict to devices with exactly that
            /// value.
            /// </summary>
            public bool? Approved { get; }

            public bool? Deleted { get; }

            public IReadOnlyList<int> DeviceTypeIds { get; }

            public bool IncludeSubTypes { get; }

            /// <summary>
            /// Only consulted when GroupIds is non-empty; it OR-s in devices that have no group
            /// membership rows at all.
            /// </summary>
            public bool IncludeDevicesWithoutGroup { get; }

            /// <summary>
            /// When set, only devices that at least one of this user's roles may see are kept, as
            /// decided by GetAllowedDevicesQueryPredicateBySecRole.
            /// </summary>
            public int? UserIdForPermissionFiltering { get; }

            /// <summary>
            /// Restricts the result to these device ids; empty or null means no restriction.
            /// </summary>
            public IReadOnlyList<int> DeviceIds { get; }

        }

        /// <summary>
        /// Carries the same filter inputs as FilterData, except that the search is a boolean
        /// expression tree; it is also captured by StatePropertySource so statistics run over the
        /// same device set as the list.
        /// </summary>
        public class FilterQueryTreeData //SearchQuery is the FilterExBoolBase
        {
            public FilterQueryTreeData(bool? approved, bool? deleted, FilterExBoolBase searchQuery, IReadOnlyList<int> groupIds, bool includeSubGroups, IReadOnlyList<int> deviceTypeIds, bool includeSubTypes, int? userIdForPermissionFiltering,
                bool includeDevicesWithoutGroup, IReadOnlyList<int> deviceIds)
            {
                SearchQuery = searchQuery;
                GroupIds = groupIds;
                IncludeSubGroups = includeSubGroups;
                Approved = approved;
                Deleted = deleted;
                DeviceTypeIds = deviceTypeIds;
                IncludeSubTypes = includeSubTypes;
                UserIdForPermissionFiltering = userIdForPermissionFiltering;
                IncludeDevicesWithoutGroup = includeDevicesWithoutGroup;
                DeviceIds = deviceIds;
            }

            /// <summary>
            /// Null means no search condition; otherwise the tree is visited by
            /// DeviceFilterExpressionBuilder and its condition count is checked against a limit
            /// before use.
            /// </summary>
            public FilterExBoolBase SearchQuery { get; }

            public IReadOnlyList<int> GroupIds { get; }

            public bool IncludeSubGroups { get; }

            public bool? Approved { get; }

            public bool? Deleted { get; }

            public IReadOnlyList<int> DeviceTypeIds { get; }

            public bool IncludeSubTypes { get; }

            public bool IncludeDevicesWithoutGroup { get; }

            public int? UserIdForPermissionFiltering { get; }

            public IReadOnlyList<int> DeviceIds { get; }
        }

        /// <summary>
        /// Derived table with one column, Value, holding the non-null values of a single property
        /// for every device that passes filterData; the statistics builders use it as their FROM
        /// source.
        /// </summary>
        private class StatePropertySource : DerivedTableBase
        {
            /// <summary>
            /// Matched either as a device group stored property id or as a device state property
            /// name, depending on which branch CreateQuery takes.
            /// </summary>
            private readonly string propertyName; 

            private readonly FilterQueryTreeData filterData;

            /// <summary>
            /// Null keeps values as stored; otherwise they are cast in SQL, for example to Int32
            /// for GetIntStatePropertyStat or Double for GetDoubleStatePropertyStat.
            /// </summary>
            private readonly ExprType castType;

            /// <summary>
            /// Passed on to the tree-based GetDevicesFilter so state property predicates inside the
            /// search tree can be expanded to their synonyms.
            /// </summary>
            private Func<string, List<string>> GetSynonyms;

            public ExprColumn Value { get; }

            internal StatePropertySource(string propertyName, FilterQueryTreeData filterData, ExprType castType, Func<string, List<string>> GetSynonyms, Alias alias = default) : base(alias)
            {
                this.filterData = filterData;
                this.castType = castType;
                this.propertyName = propertyName;
                this.GetSynonyms = GetSynonyms;

                // Value is declared as a string column even when castType makes the SQL value
                // numeric; callers that need a typed result read it through their own aggregate
                // columns.
                Value = CreateStringColumn(nameof(Value));
            }

            /// <summary>
            /// Produces the inner SELECT: one branch for device group stored properties, the other
            /// for device state values; both drop NULL values and keep only devices matching the
            /// filter.
            /// </summary>
            protected override IExprSubQuery CreateQuery()
            {
                if (StoredProperty.CheckIsDeviceGroupStoredPropertyId(propertyName))
                {
                    // Each branch creates its own PrimaryTables so the filter subquery has table
                    // references separate from the value tables it is correlated with.
                    var tSub = new StoredPropertyDeviceGroupDeviceValueQuery();
                    var tPrimaries = new PrimaryTables();
                    var tSp = AllTables.GetStoredProperties();
                    // Correlated EXISTS that reruns the whole device filter for the device that
                    // owns the value row; selecting the constant 1 is enough because only
                    // existence matters.
                    var filterClause = Exists(GetDeviceTablesPrimaryJoin(tPrimaries, new ExprValue[] { 1 }).Where(GetDevicesFilter(tPrimaries, filterData, GetSynonyms)
                         & tPrimaries.Devices.Id == tSub.DeviceId));
                    // With a cast, the CASE repeats the PropertyId test, so only rows of this
                    // property are cast and any other row yields NULL instead of a cast value.
                    return SqQueryBuilder
                        .Select(
                            (castType == null
                                ? (ExprValue)tSub.Value
                                : SqQueryBuilder.Case()
                                    .When(tSp.PropertyId == propertyName)
                                    .Then(SqQueryBuilder.Cast(tSub.Value, castType))
                                    .Else(SqQueryBuilder.Null)).As(Value))
                        .From(tSub)
                        .InnerJoin(tSp, on: tSp.Id == tSub.StoredPropertyId)
                        .Where(
                            SqQueryBuilder.IsNotNull(tSub.Value)
                            & tSp.PropertyId == propertyName
                            & filterClause
                        ).Done();
                }

                // State values are linked to their property definition by PropertyId and selected
                // by property name.
                var tStates = AllTables.GetDeviceStateProperties();
                var tStatesValues = AllTables.GetDeviceStateValues();
                var tPrimary = new PrimaryTables();

                // Same correlated EXISTS as the stored property branch, tied to the owning device
                // through DeviceId.
                var stateFilterClause = Exists(GetDeviceTablesPrimaryJoin(tPrimary, new ExprValue[] { 1 }).Where(GetDevicesFilter(tPrimary, filterData, GetSynonyms)
                     & tPrimary.Devices.Id == tStatesValues.DeviceId));

                // Here the cast, when requested, is applied directly to the value; rows are
                // restricted to the property name and to non-null values in the WHERE clause.
                return SqQueryBuilder.Select((castType == null ? (ExprValue)tStatesValues.Value : SqQueryBuilder.Cast(tStatesValues.Value, castType)).As(Value))
                    .From(tStatesValues)
                    .InnerJoin(tStates, on: tStates.Id == tStatesValues.PropertyId)
                    .Where(
                        tStates.Name == propertyName
                        & SqQueryBuilder.IsNotNull(tStatesValues.Value)
                        & stateFilterClause
                        ).Done();

            }
        }

        /// <summary>
        /// Histogram of a date-valued property by distance from now in interval units, in three
        /// nested levels: query1 turns each value into a DATEDIFF, query2 counts rows per
        /// difference, and main keeps the first take differences with a grand total. Example:
        /// differences 0, 0, 1 and 3 with take 2 give rows (0, 2, 4) and (1, 1, 4), since
        /// TotalCount is computed over all groups before TOP is applied.
        /// </summary>
        public static IExprQuery GetStatePropertyGroupByDateDiff(
            string propertyId,
            DateTimeOffset now,
            DateAddDatePart interval,
            int take,
            FilterQueryTreeData filterData,
            Func<string, List<string>> GetSynonyms,
            out Func<ISqDataRecordReader, (int dateDiff, int count, int totalCount)> reader)
        {
            // No cast here: values stay as stored strings and are converted inside query1.
            var ksp = new StatePropertySource(propertyId, filterData, null, GetSynonyms);

            // These column objects name the output columns and are reused by the reader, so query
            // and reader must come from the same call.
            var countColl = CustomColumnFactory.Int32("Count");
            var totalCountColl = CustomColumnFactory.Int32("TotalCount");
            var dateDiffColl = CustomColumnFactory.Int32("DateDiff");

            // TRY_CONVERT returns NULL for text that is not a valid datetime2, and those NULL
            // differences are dropped in query2; now.LocalDateTime converts now to the server's
            // local time before it is sent as the end point.
            var query1 = SqQueryBuilder.Select(DateDiff(interval,
                    SqQueryBuilder.ScalarFunctionSys("TRY_CONVERT", SqQueryBuilder.UnsafeValue("datetime2"), ksp.Value),
                    now.LocalDateTime).As(dateDiffColl))
                .From(ksp)
                .Where(ksp.Value != DateTimeOffset.MinValue.UtcDateTime.ToString("O"))
                .As(SqQueryBuilder.TableAlias());

            // Groups by the difference and counts rows per group; NULL differences from failed
            // conversions are removed first.
            var query2 = SqQueryBuilder.Select(dateDiffColl, SqQueryBuilder.CountOne().As(countColl))
                .From(query1)
                .Where(SqQueryBuilder.IsNotNull(dateDiffColl))
                .GroupBy(dateDiffColl)
                .As(SqQueryBuilder.TableAlias());

            // Ordered by difference ascending, so the smallest differences are kept when take cuts
            // the list.
            var main = SqQueryBuilder.SelectTop(take, dateDiffColl, countColl, SumOver(countColl).As(totalCountColl))
                .From(query2)
                .OrderBy(dateDiffColl)
                .Done();

            // The reader returns the three values in select order: difference, rows in that group,
            // rows in all groups.
            reader = r => (dateDiffColl.Read(r), countColl.Read(r), totalCountColl.Read(r));

            return main;
        }

        /// <summary>
        /// Counts devices per distinct value of a property and returns the take most frequent
        /// values with the total count over all values. Example: values a, a, b, c with take 1 give
        /// the single row (a, 2, 4).
        /// </summary>
        public static IExprQuery GetStatePropertyGroupByCount(
            string propertyId,
            FilterQueryTreeData filterData,
            int take,
            Func<string, List<string>> GetSynonyms,
            out Func<ISqDataRecordReader, (string value, int count, int totalCount)> reader)
        {
            // NULL values never reach here because StatePropertySource already filters them out.
            var ksp = new StatePropertySource(propertyId, filterData, null, GetSynonyms);

            var countColl = CustomColumnFactory.Int32("Count");
            var totalCountColl = CustomColumnFactory.Int32("TotalCount");
            var valueColl = CustomColumnFactory.String("Value");

            // Grouping by the raw stored text means values are compared as strings, so differently
            // written equal numbers form separate groups.
            var query2 = SqQueryBuilder.Select(ksp.Value.As(valueColl), SqQueryBuilder.CountOne().As(countColl))
                .From(ksp)
                .GroupBy(ksp.Value)
                .As(SqQueryBuilder.TableAlias());

            // Columns are qualified with query2's alias so the outer SELECT refers to the derived
            // table rather than to the inner column definitions.
            var main = SqQueryBuilder.SelectTop(take, valueColl.WithSource(query2.Alias), countColl.WithSource(query2.Alias), SumOver(countColl.WithSource(query2.Alias)).As(totalCountColl))
                .From(query2)
                .OrderBy(SqQueryBuilder.Desc(countColl))
                .Done();

            // valueColl and countColl are the same objects used to alias the inner query, which is
            // what lets the reader find them by name.
            reader = r => (valueColl.Read(r), countColl.Read(r), totalCountColl.Read(r));

            return main;
        }

        
        /// <summary>
        /// Returns a single row with take columns; column i counts values v with start + i * step
        /// &lt;= v &lt; start + (i + 1) * step, computed in SQL after casting values to type.
        /// Example: start 0, step 10, take 3 and values 5, 12, 12, 40 give 1, 2, 0, and 40 falls
        /// outside every bucket.
        /// </summary>
        public static IExprQuery GetNumericStatePropertyDistribution(
            string propertyId,
            FilterQueryTreeData filterData, 
            int take,
            ExprValue start,
            ExprValue step,
            ExprType type,
            Func<string, List<string>> GetSynonyms)
        {
            // Values are cast to the requested type inside the derived table so the range
            // comparisons are numeric rather than textual.
            var ksp = new StatePropertySource(propertyId, filterData, type, GetSynonyms);

            // Capacity take; a negative take makes the List constructor throw
            // ArgumentOutOfRangeException before any SQL is built.
            var perInterval = new List<IExprSelecting>(take);

            for (var i = 0; i < take; i++)
            {
                // Half-open intervals make a value on a boundary land in exactly one bucket, e.g.
                // 10 goes to [10, 20) and not to [0, 10).
                var query2 = (start + i * step <= ksp.Value)
                            & (ksp.Value < start + (i + 1) * step);

                // SUM of a 1/0 CASE counts matching rows per bucket in the same scan; the columns
                // are given no alias.
                perInterval.Add(SqQueryBuilder.Sum(SqQueryBuilder.Case().When(query2).Then(1).Else(0)));
            }

            // No reader is returned, so callers read the counts by position.
            var main = SqQueryBuilder.Select(perInterval)
                .From(ksp)
                .Done();
            return main;
        }



        /// <summary>
        /// Returns minimum, maximum, distinct count and row count of a property cast to Int32, over
        /// the filtered devices.
        /// </summary>
        public static IExprQuery GetIntStatePropertyStat(
            string propertyId,
            FilterQueryTreeData filterData,
            Func<string, List<string>> GetSynonyms,
            out Func<ISqDataRecordReader, (int min, int max, int countDis, int count)> reader)
        {
            var ksp = new StatePropertySource(propertyId, filterData, SqQueryBuilder.SqlType.Int32, GetSynonyms);

            // MIN and MAX are NULL when no rows match, hence nullable columns; the COUNT columns
            // are always present.
            var cMin = CustomColumnFactory.NullableInt32("Min");
            var cMax = CustomColumnFactory.NullableInt32("Max");
            var cCountDistinct = CustomColumnFactory.Int32("CountDis");
            var cCount = CustomColumnFactory.Int32("Count");

            var main = SqQueryBuilder.Select(SqQueryBuilder.Min(ksp.Value).As(cMin), SqQueryBuilder.Max(ksp.Value).As(cMax), SqQueryBuilder.CountDistinct(ksp.Value).As(cCountDistinct), SqQueryBuilder.CountOne().As(cCount))
                .From(ksp)
                .Done();

            // NULL minimum or maximum becomes 0, so an empty set reads as (0, 0, 0, 0); callers
            // can tell it apart from real zeros only by the count.
            reader = r => (cMin.Read(r) ?? 0, cMax.Read(r) ?? 0, cCountDistinct.Read(r), cCount.Read(r));

            return main;
        }

        /// <summary>
        /// Same as GetIntStatePropertyStat, but values are cast to Double and empty results read as
        /// 0.0.
        /// </summary>
        public static IExprQuery GetDoubleStatePropertyStat(
            string propertyId,
            FilterQueryTreeData filterData,
            Func<string, List<string>> GetSynonyms,
            out Func<ISqDataRecordReader, (double min, double max, int countDis, int count)> reader)
        {
            var ksp = new StatePropertySource(propertyId, filterData, SqQueryBuilder.SqlType.Double, GetSynonyms);

            var cMin = CustomColumnFactory.NullableDouble("Min");
            var cMax = CustomColumnFactory.NullableDouble("Max");
            var cCountDistinct = CustomColumnFactory.Int32("CountDis");
            var cCount = CustomColumnFactory.Int32("Count");

            var main = SqQueryBuilder.Select(SqQueryBuilder.Min(ksp.Value).As(cMin), SqQueryBuilder.Max(ksp.Value).As(cMax), SqQueryBuilder.CountDistinct(ksp.Value).As(cCountDistinct), SqQueryBuilder.CountOne().As(cCount))
                .From(ksp)
                .Done();

            // An empty input yields (0.0, 0.0, 0, 0) because the NULL aggregates are replaced with
            // 0.0.
            reader = r => (cMin.Read(r) ?? 0.0, cMax.Read(r) ?? 0.0, cCountDistinct.Read(r), cCount.Read(r));

            return main;
        }

        // --- queryGroupByDateDiff ---
        public static IExprQuery GetQueryGroupByDateDiff(
            Func<PrimaryTables, TableColumn> groupByColumnProvider,
            DateTimeOffset now,
            DateAddDatePart interval,
            int take,
            FilterQueryTreeData filterData,
            Func<string, List<string>> GetSynonyms,
            out Func<ISqDataRecordReader, (int dateDiff, int count, int totalCount)> reader
            )
        {

            // Counts filtered devices by how many interval units a device table column, chosen by
            // groupByColumnProvider, lies before now; the provider receives this PrimaryTables set
            // so its column belongs to the same query.
            var tables = new PrimaryTables();
            var groupByColumn = groupByColumnProvider(tables);

            var dateDiffColl = CustomColumnFactory.Int32("DateDiff");
            var countColl = CustomColumnFactory.Int32("Count");
            var totalCountColl = CustomColumnFactory.Int32("TotalCount");

            var clause = GetDevicesFilter(tables, filterData, GetSynonyms);
            // Devices whose column is NULL are excluded before grouping.
            clause &= SqQueryBuilder.IsNotNull(groupByColumn);
           
            IExprSelecting diffTerms;
            // For calendar intervals the column is moved to now's UTC offset, in minutes, and
            // reduced to a date, then compared with the date part of now at that offset, so day
            // boundaries follow the caller's clock. Example: with an offset of +120, a value at
            // 23:30 UTC falls on the next local day, and its day difference is one lower than its
            // UTC date would give.
            if (interval == DateAddDatePart.Day || interval == DateAddDatePart.Week || interval == DateAddDatePart.Month || interval == DateAddDatePart.Year)
            {
                var offsetInt = (int)now.Offset.TotalMinutes;
                var endDate = now.DateTime.Date; 
                var tConvert = SqQueryBuilder.ScalarFunctionSys("CONVERT",SqQueryBuilder.UnsafeValue("date"), SqQueryBuilder.ScalarFunctionSys("SWITCHOFFSET", groupByColumn, offsetInt));
                diffTerms = DateDiff(interval, tConvert, endDate);
            }
            else
            {
                // Finer intervals compare the column with now directly; DATEDIFF counts boundaries
                // crossed, not elapsed whole units.
                diffTerms = DateDiff(interval, groupByColumn, now);
            }
            // query1 selects only the difference, but it goes through the primary join so the
            // filter can refer to type and protocol tables.
            var query1 = GetDeviceTablesPrimaryJoin(tables, new IExprSelecting[] { diffTerms.As(dateDiffColl) })
                .Where(clause)
                .As(SqQueryBuilder.TableAlias());

            var query2 = SqQueryBuilder.Select(dateDiffColl, SqQueryBuilder.CountOne().As(countColl))
                .From(query1)
                .GroupBy(dateDiffColl)
                .As(SqQueryBuilder.TableAlias());

            // Differences are sorted ascending and TotalCount is summed over all groups before TOP
            // is applied.
            var main = SqQueryBuilder.SelectTop(take, dateDiffColl, countColl, SumOver(countColl).As(totalCountColl))
                .From(query2)
                .OrderBy(dateDiffColl)
                .Done();

            reader = r => (dateDiffColl.Read(r), countColl.Read(r), totalCountColl.Read(r));

            return main;
        }

        // --- queryGroupBy ---
        public static IExprQuery GetQueryGroupBy(
            Func<PrimaryTables, TableColumn> groupByColumnProvider,
            Func<PrimaryTables, ExprBoolean> extraFilter,
            int take,
            bool includeNull,
            FilterQueryTreeData filterData,
            Func<string, List<string>> GetSynonyms,
            out Func<ISqDataRecordReader, (string value, int count, int totalCount)> reader)
        {
            // Counts filtered devices per value of a column chosen by groupByColumnProvider and
            // returns the take most frequent values with the total over all groups. Example:
            // values x, x, y with take 5 give (x, 2, 3) and (y, 1, 3).
            var tables = new PrimaryTables();
            var groupByColumn = groupByColumnProvider(tables);

            var countColl = CustomColumnFactory.Int32("Count");
            var totalCountColl = CustomColumnFactory.Int32("TotalCount");

            var clause = GetDevicesFilter(tables, filterData, GetSynonyms);

            // When includeNull is true, devices with a NULL value form one group of their own,
            // because GROUP BY puts NULLs together.
            if (!includeNull)
            {
                clause &= SqQueryBuilder.IsNotNull(groupByColumn);
            }
            // The extra filter gets the same tables so it can use any joined table; it is AND-ed
            // after the device filter.
            if (extraFilter != null)
            {
                clause &= extraFilter(tables);
            }

            // Grouping happens inside the joined query; the outer SELECT only orders, cuts to take
            // and adds the total.
            var query1 = GetDeviceTablesPrimaryJoin(
                    tables, 
                    new IExprSelecting[]
                    {
                        groupByColumn, 
                        SqQueryBuilder.CountOne().As(countColl)
                    })
                .Where(clause)
                .GroupBy(groupByColumn)
                .As(SqQueryBuilder.TableAlias());

            // Columns are re-sourced to query1's alias so the outer query refers to the derived
            // table.
            var main = SqQueryBuilder.SelectTop(take, groupByColumn.WithSource(query1.Alias), countColl.WithSource(query1.Alias), SumOver(countColl.WithSource(query1.Alias)).As(totalCountColl))
                .From(query1)
                .OrderBy(SqQueryBuilder.Desc(countColl.WithSource(query1.Alias)))
                .Done();

            // ReadAsString turns the grouped value into text whatever the column's type, so one
            // reader shape serves all grouped columns.
            reader = r => (groupByColumn.ReadAsString(r), countColl.Read(r), totalCountColl.Read(r));

            return main;
        }

        /// <summary>
        /// Builds the paged device list for the flat filter: selects device columns plus
        /// ExtraFields, applies the filter, adds ordering, then OFFSET skip and FETCH take.
        /// </summary>
        public static ExprSelectOffsetFetch GetQuery(
            FilterData filterData,
            IReadOnlyList<string> sortByFields,
            bool sortAsc,
            int skip,
            int? take,
            IDevicePropertyTypeResolver propertyTypeResolver,
            out Func<ISqDataRecordReader, Device> reader)
        {
            var tables = new PrimaryTables();

            // The selected columns must match what ReadDevice reads: SqDeviceEfDto columns by
            // their names and ExtraFields by its aliases.
            var primaryTableSelecting = SqDeviceEfDto.GetColumns(tables.Devices).Combine(ExtraFields.GetColumns(tables ));

            var where = GetDevicesFilter(tables, filterData);

            var query = GetDeviceTablesPrimaryJoin(tables, primaryTableSelecting)
                .Where(where)
                .Done();

            // Ordering is added before offset and fetch; for property sort fields AddOrderBy may
            // also add joins to the query.
            var frames = SyntaxModifyExtensions.AddOffsetFetch(AddOrderBy(tables, query, sortByFields, sortAsc, propertyTypeResolver), skip, take);

            // The reader uses the same tables instance as the query, since both column readers
            // look up columns defined on it.
            reader = r => ReadDevice(r, tables);

            return frames;
        }

        /// <summary>
        /// Same as the other GetQuery overload, except the filter comes from a search tree and
        /// GetSynonyms is used to expand state property predicates.
        /// </summary>
        public static ExprSelectOffsetFetch GetQuery(
            FilterQueryTreeData filterData,
            IReadOnlyList<string> sortByFields,
            bool sortAsc,
            int skip,
            int? take,
            Func<string, List<string>> GetSynonyms,
            IDevicePropertyTypeResolver propertyTypeResolver,
            out Func<ISqDataRecordReader, Device> reader)
        {
            var tables = new PrimaryTables();

            var primaryTableSelecting = SqDeviceEfDto.GetColumns(tables.Devices).Combine(ExtraFields.GetColumns(tables));

            var where = GetDevicesFilter(tables, filterData, GetSynonyms);

            var query = GetDeviceTablesPrimaryJoin(tables, primaryTableSelecting)
                .Where(where)
                .Done();

            var frames = SyntaxModifyExtensions.AddOffsetFetch(AddOrderBy(tables, query, sortByFields, sortAsc, propertyTypeResolver), skip, take);

            reader = r => ReadDevice(r, tables);

            return frames;
        }

    /// <summary>
    /// Yields two statements that must run in order: first delete every row of the device type
    /// closure table, then insert rows produced by CteTypeRelation. Because this is an iterator,
    /// each statement is built only when the caller enumerates to it.
    /// </summary>
    public static IEnumerable<IExprExec> GetDeviceTypeClosureUpdateQueries()
    {
        var pTables = new PrimaryTables();

        yield return SqQueryBuilder.Delete(pTables.DeviceTypeClosure).All(); // # clear closure table

        //# populate closure table
        var tDeviceTypeClosure = AllTables.GetDeviceTypeClosure();
        var cte = new CteTypeRelation();
        
        // A NULL parent is written as 0, so root types get parent 0 in the closure table.
        var query2 = SqQueryBuilder.Select(cte.Id, SqQueryBuilder.IsNull(cte.ParentId, 0), cte.Depth)
            .From(cte);

        // The insert column order Id, ParentId, Depth matches the select list above.
        var query3 = SqQueryBuilder.InsertInto(tDeviceTypeClosure, tDeviceTypeClosure.Id, tDeviceTypeClosure.ParentId, tDeviceTypeClosure.Depth).From(query2);

        yield return query3;
    }

        /// <summary>
        /// Maps one result row into a Device, combining the device table columns with the
        /// joined-table values read by ExtraFields.
        /// </summary>
        private static Device ReadDevice(ISqDataRecordReader r, PrimaryTables tables)
        {
            var efDto = SqDeviceEfDto.Read(r, tables.Devices);
            var extra = ExtraFields.Read(r, tables);

            // Protocol is always created, with a null Name when the device has no protocol
            // definition; the status fields are cast from stored numbers to their enums.
            var result = new Device
            {
                Id = efDto.Id,
                ProtocolAdapterId = efDto.ProtocolAdapterId,
                ProtocolId = efDto.ProtocolId,
                ProtocolInstanceId = efDto.ProtocolInstanceId,
                Description = efDto.Description,
                DeviceTypeId = efDto.DeviceTypeId,
                Name = efDto.Name,
                DiscoverDate = efDto.DiscoverDate,
                Approved = efDto.Approved,
                Deleted = efDto.Deleted,
                Protocol = new ProtocolDefinition { Name = extra.ProtocolDefinitionsName },
                Status = (DeviceStatus)efDto.Status,
                ActiveIpAddress = efDto.ActiveIpAddress,
                ConnectionStatus = (ConnectionStatus)efDto.ConnectionStatus,
                LastUpdate = efDto.LastUpdate,
                LastSeenTime = efDto.LastSeenTime,
                ApprovalDate = efDto.ApprovalDate,
                LastConnectionCheckTime = efDto.LastConnectionCheckTime,
                LastConnectionUpdateTime = efDto.LastConnectionUpdateTime,
                ComplianceStatus = (ComplianceStatus)efDto.ComplianceStatus,
                NewFirmwareAvailable = efDto.NewFirmwareAvailable,
            };
            // Adapter and instance objects are created only when the left-joined name is
            // non-empty, so devices without them keep those properties unset.
            if (!string.IsNullOrEmpty(extra.ProtocolAdaptersName))
            {
                result.ProtocolAdapter = new ProtocolAdapter() { Name = extra.ProtocolAdaptersName, IsConnected = extra.ProtocolAdaptersIsConnected.GetValueOrDefault() };
            }
            if (!string.IsNullOrEmpty(extra.ProtocolInstancesName))
            {
                var pi = new ProtocolInstance() { Name = extra.ProtocolInstancesName };
                // The link object is created empty together with its id, and IsConnected is set
                // only when the instance has that link id; otherwise it keeps its default value.
                if (extra.ProtocolToProtocolAdapterId.HasValue)
                {
                    pi.ProtocolToProtocolAdapter = new ProtocolToProtocolAdapter();
                    pi.ProtocolToProtocolAdapterId = extra.ProtocolToProtocolAdapterId;
                    pi.IsConnected = extra.ProtocolInstancesIsConnected.GetValueOrDefault();
                }
                result.ProtocolInstance = pi;
            }
            return result;
        }

        /// <summary>
        /// Selects the given columns from devices with left joins to type, adapter, instance and
        /// protocol definition, so a device missing any of them still appears with NULLs for that
        /// table. It returns the join builder so callers can add WHERE, GROUP BY or an alias.
        /// </summary>
        private static IQuerySpecificationBuilderJoin GetDeviceTablesPrimaryJoin(PrimaryTables tables, IReadOnlyList<IExprSelecting> columns)
        {
            return SqQueryBuilder.Select(columns)
                .From(tables.Devices)
                .LeftJoin(tables.DeviceTypes, on: tables.DeviceTypes.Id == tables.Devices.DeviceTypeId)
                .LeftJoin(tables.ProtocolAdapters, on: tables.ProtocolAdapters.Id == tables.Devices.ProtocolAdapterId)
                .LeftJoin(tables.ProtocolInstances, on: tables.ProtocolInstances.Id == tables.Devices.ProtocolInstanceId)
                .LeftJoin(tables.ProtocolDefinitions, on: tables.ProtocolDefinitions.Id == tables.Devices.ProtocolId);
        }

        /// <summary>
        /// Holds the joined-table columns the device list needs; GetColumns and Read must use the
        /// same aliases, or Read will not find its columns.
        /// </summary>
        private class ExtraFields
        {
            /// <summary>
            /// Aliases such as dtName and piName keep joined columns from clashing with same-named
            /// device columns; Deactivated and ProtocolToProtocolAdapterId stay unaliased and are
            /// read by their own column names.
            /// </summary>
            public static IReadOnlyList<IExprSelecting> GetColumns(PrimaryTables tables)
            {
                return new List<IExprSelecting>
                {
                    tables.DeviceTypes.Deactivated,
                    tables.DeviceTypes.InternalId.As("dtInternalId"),
                    tables.DeviceTypes.Name.As("dtName"),
                    tables.ProtocolInstances.ProtocolToProtocolAdapterId,
                    tables.ProtocolInstances.IsConnected.As("piIsConnected"),
                    tables.ProtocolInstances.Name.As("piName"),
                    tables.ProtocolAdapters.Name.As("paName"),
                    tables.ProtocolAdapters.IsConnected.As("paIsConnected"),
                    tables.ProtocolDefinitions.Name.As("pdName"),
                };
            }

            public static ExtraFields Read(ISqDataRecordReader r, PrimaryTables tables)
            {
                return new ExtraFields
                {
                    DeviceTypesDeactivated = r.GetNullableBoolean(tables.DeviceTypes.Deactivated.ColumnName.Name) ?? false,
                    DeviceTypesInternalId = r.GetNullableString("dtInternalId"),
                    DeviceTypesName = r.GetNullableString("dtName"),
                    ProtocolToProtocolAdapterId = tables.ProtocolInstances.ProtocolToProtocolAdapterId.Read(r),
                    ProtocolInstancesIsConnected = r.GetNullableBoolean("piIsConnected"),
                    ProtocolInstancesName = r.GetNullableString("piName"),
                    ProtocolAdaptersName = r.GetNullableString("paName"),
                    ProtocolAdaptersIsConnected = r.GetNullableBoolean("paIsConnected"),
                    ProtocolDefinitionsName = r.GetNullableString("pdName"),
                };
            }

            public bool DeviceTypesDeactivated { get; set; }
            public string DeviceTypesInternalId { get; set; }
            public string DeviceTypesName { get; set; }
            public int? ProtocolToProtocolAdapterId { get; set; }
            public string ProtocolAdaptersName { get; set; }
            public bool? ProtocolInstancesIsConnected { get; set; }
            public string ProtocolInstancesName { get; set; }
            public bool? ProtocolAdaptersIsConnected { get; set; }
            public string ProtocolDefinitionsName { get; set; }
        }

        /// <summary>
        /// One set of table references used by a single query: its predicates, selected columns and
        /// reader must all be built from the same instance.
        /// </summary>
        public class PrimaryTables
        {
            /// <summary>
            /// The constructor is internal, so instances are created only inside this assembly,
            /// mainly by the builders here.
            /// </summary>
            internal PrimaryTables()
            {
                Devices = AllTables.GetDevices();
                DeviceTypes = AllTables.GetDeviceTypes();
                ProtocolAdapters = AllTables.GetProtocolAdapters();
                ProtocolInstances = AllTables.GetProtocolInstances();
                ProtocolDefinitions = AllTables.GetProtocolDefinitions();
                DeviceTypeClosure = AllTables.GetDeviceTypeClosure();

            }

            public TblProtocolDefinitions ProtocolDefinitions { get; }
            public TblProtocolInstances ProtocolInstances { get; }
            public TblProtocolAdapters ProtocolAdapters { get; }
            public TblDeviceTypes DeviceTypes { get; }
            public TblDevices Devices { get; }
            public TblDeviceTypeClosure DeviceTypeClosure { get; }
        }

        /// <summary>
        /// Builds the device filter from FilterData as an AND of every condition whose input is
        /// set; it starts from null and returns null when no condition applies.
        /// </summary>
        private static ExprBoolean GetDevicesFilter(PrimaryTables tables, FilterData filterData)
        {
            ExprBoolean filterQuery = null;
            if (filterData.Approved != null) // Take Into Account Both false and true (Complimentary) values
            {
                filterQuery &= tables.Devices.Approved == filterData.Approved.Value;
            }
            if (filterData.Deleted != null) // Take Into Account Both false and true (Complimentary) values
            {
                filterQuery &= tables.Devices.Deleted == filterData.Deleted.Value;
            }
            // Four group variants follow: with or without subgroups, and with or without devices
            // that have no group.
            if (filterData.GroupIds != null && filterData.GroupIds.Count > 0)
            {
                var tDeviceInDeviceGroups = AllTables.GetDeviceInDeviceGroups();
                if (filterData.IncludeSubGroups)
                {
                    // With subgroups, a device matches when it is in any group whose closure row
                    // has one of GroupIds as ParentId. Example: for GroupIds [A] and a device in
                    // group B, it matches when the closure has a row with Id B and ParentId A.
                    // Devices with no membership rows are OR-ed in.
                    if (filterData.IncludeDevicesWithoutGroup)
                    {
                        var tDeviceGroupClosure = AllTables.GetDeviceGroupClosure();
                        filterQuery &= Exists(SqQueryBuilder
                                                  .SelectOne()
                                                  .From(tDeviceGroupClosure)
                                                  .InnerJoin(tDeviceInDeviceGroups, on: tDeviceInDeviceGroups.DeviceGroupId == tDeviceGroupClosure.Id)
                                                  .Where(tDeviceGroupClosure.ParentId.In(filterData.GroupIds)
                                                         & tDeviceInDeviceGroups.DeviceId == tables.Devices.Id))
                                        | !Exists(SqQueryBuilder
                                                      .SelectOne()
                                                      .From(tDeviceInDeviceGroups)
                                                      .Where(tDeviceInDeviceGroups.DeviceId == tables.Devices.Id));
                    }
                    else
                    {
                        var tDeviceGroupClosure = AllTables.GetDeviceGroupClosure();
                        filterQuery &= Exists(SqQueryBuilder
                            .SelectOne()
                            .From(tDeviceGroupClosure)
                            .InnerJoin(tDeviceInDeviceGroups, on: tDeviceInDeviceGroups.DeviceGroupId == tDeviceGroupClosure.Id)
                            .Where(tDeviceGroupClosure.ParentId.In(filterData.GroupIds)
                                & tDeviceInDeviceGroups.DeviceId == tables.Devices.Id));
                    }
                }
                else
                {
                    // Without subgroups only direct membership in one of GroupIds counts, again
                    // OR-ed with devices that have no membership rows.
                    if (filterData.IncludeDevicesWithoutGroup)
                    {
                        filterQuery &= Exists(SqQueryBuilder
                                                  .SelectOne()
                                                  .From(tDeviceInDeviceGroups)
                                                  .Where(tDeviceInDeviceGroups.DeviceGroupId.In(
                                                      filterData.GroupIds) &
                                                      tDeviceInDeviceGroups.DeviceId ==
                                                      tables.Devices.Id)) |
                                        !Exists(SqQueryBuilder
                                                    .SelectOne()
                                                    .From(tDeviceInDeviceGroups)
                                                    .Where(tDeviceInDeviceGroups.DeviceId ==
                                                           tables.Devices.Id));
                    }
                    else
                    {
                        filterQuery &= Exists(SqQueryBuilder
                            .SelectOne()
                            .From(tDeviceInDeviceGroups)
                            .Where(tDeviceInDeviceGroups.DeviceGroupId.In(filterData.GroupIds)
                                & tDeviceInDeviceGroups.DeviceId == tables.Devices.Id));
                    }
                }
            }
            // Type conditions test the left-joined DeviceTypes.Id, so a device without a type
            // never matches either branch.
            if (filterData.DeviceTypeIds != null && filterData.DeviceTypeIds.Count > 0)
            {
                // With subtypes, a device type matches when the type closure links it to one of
                // DeviceTypeIds as a ParentId.
                if (filterData.IncludeSubTypes)
                {
                    var tDevTypeClosure = AllTables.GetDeviceTypeClosure();
                    filterQuery &= Exists(SqQueryBuilder
                        .SelectOne()
                        .From(tDevTypeClosure)
                        .Where(tDevTypeClosure.ParentId.In(filterData.DeviceTypeIds)
                            & tDevTypeClosure.Id == tables.DeviceTypes.Id));
                }
                else
                {
                    filterQuery &= tables.DeviceTypes.Id.In(filterData.DeviceTypeIds);
                }
                
            }
            if (filterData.DeviceIds != null && filterData.DeviceIds.Count > 0)
            {
                filterQuery &= tables.Devices.Id.In(filterData.DeviceIds);
            }
            // The role query lists the user's roles; the device passes when any of those roles
            // satisfies the allowed-device predicate.
            if (filterData.UserIdForPermissionFiltering.HasValue)
            {
                var tUserRoles = new UserAllRolesQuery(filterData.UserIdForPermissionFiltering.Value);
                filterQuery &= Exists(SqQueryBuilder
                    .SelectOne()
                    .From(tUserRoles)
                    .Where(GetAllowedDevicesQueryPredicateBySecRole(tUserRoles.SecurityRoleId,
                                                                    tables.Devices.Id,
                                                                    tables.Devices.DeviceTypeId)));      
            }
            // Each search item is AND-ed independently, so all items must hold.
            if (filterData.SearchQuery != null && filterData.SearchQuery.Count > 0)
            {
                foreach (var queryItem in filterData.SearchQuery)
                {
                    // Null means the item names an unsupported field or has an empty value, and it
                    // is skipped.
                    var whereClause = GetWhereClauseForDeviceSearch(tables, queryItem);
                    if (whereClause != null)
                        filterQuery &= whereClause;
                }
            }
            return filterQuery;
        }

        /// <summary>
        /// Tree-based variant: the fixed filters are built exactly as in the FilterData overload,
        /// and only the search part differs.
        /// </summary>
        private static ExprBoolean GetDevicesFilter(PrimaryTables tables, FilterQueryTreeData filterData, Func<string, List<string>> GetSynonyms)
        {
            ExprBoolean filterQuery = null;
            if (filterData.Approved != null) // Take Into Account Both false and true (Complimentary) values
            {
                filterQuery &= tables.Devices.Approved == filterData.Approved.Value;
            }
            if (filterData.Deleted != null) // Take Into Account Both false and true (Complimentary) values
            {
                filterQuery &= tables.Devices.Deleted == filterData.Deleted.Value;
            }
            if (filterData.GroupIds != null && filterData.GroupIds.Count > 0)
            {
                var tDeviceInDeviceGroups = AllTables.GetDeviceInDeviceGroups();
                if (filterData.IncludeSubGroups)
                {
                    if (filterData.IncludeDevicesWithoutGroup)
                    {
                        var tDeviceGroupClosure = AllTables.GetDeviceGroupClosure();
                        filterQuery &= Exists(SqQueryBuilder
                                            .SelectOne()
                                            .From(tDeviceGroupClosure)
                                            .InnerJoin(tDeviceInDeviceGroups, on: tDeviceInDeviceGroups.DeviceGroupId == tDeviceGroupClosure.Id)
                                            .Where(tDeviceGroupClosure.ParentId.In(filterData.GroupIds)
                                             & tDeviceInDeviceGroups.DeviceId == tables.Devices.Id))
                                | !Exists(SqQueryBuilder
                                            .SelectOne()
                                            .From(tDeviceInDeviceGroups)
                                            .Where(tDeviceInDeviceGroups.DeviceId == tables.Devices.Id));
                    }
                    else
                    {
                        var tDeviceGroupClosure = AllTables.GetDeviceGroupClosure();
                        filterQuery &= Exists(SqQueryBuilder
                            .SelectOne()
                            .From(tDeviceGroupClosure)
                            .InnerJoin(tDeviceInDeviceGroups, on: tDeviceInDeviceGroups.DeviceGroupId == tDeviceGroupClosure.Id)
                            .Where(tDeviceGroupClosure.ParentId.In(filterData.GroupIds)
                                & tDeviceInDeviceGroups.DeviceId == tables.Devices.Id));
                    }
                }
                else
                {
                    if (filterData.IncludeDevicesWithoutGroup)
                    {
                        filterQuery &= Exists(SqQueryBuilder
                                                  .SelectOne()
                                                  .From(tDeviceInDeviceGroups)
                                                  .Where(tDeviceInDeviceGroups.DeviceGroupId.In(
                                                      filterData.GroupIds) &
                                                      tDeviceInDeviceGroups.DeviceId ==
                                                      tables.Devices.Id)) |
                                        !Exists(SqQueryBuilder
                                                    .SelectOne()
                                                    .From(tDeviceInDeviceGroups)
                                                    .Where(tDeviceInDeviceGroups.DeviceId ==
                                                           tables.Devices.Id));
                    }
                    else
                    {
                        filterQuery &= Exists(SqQueryBuilder
                            .SelectOne()
                            .From(tDeviceInDeviceGroups)
                            .Where(tDeviceInDeviceGroups.DeviceGroupId.In(filterData.GroupIds)
                                & tDeviceInDeviceGroups.DeviceId == tables.Devices.Id));
                    }
                }
            }
            if (filterData.DeviceTypeIds != null && filterData.DeviceTypeIds.Count > 0)
            {
                if (filterData.IncludeSubTypes)
                {
                    var tDevTypeClosure = AllTables.GetDeviceTypeClosure();
                    filterQuery &= Exists(SqQueryBuilder
                        .SelectOne()
                        .From(tDevTypeClosure)
                        .Where(tDevTypeClosure.ParentId.In(filterData.DeviceTypeIds)
                            & tDevTypeClosure.Id == tables.DeviceTypes.Id));
                }
                else
                {
                    filterQuery &= tables.DeviceTypes.Id.In(filterData.DeviceTypeIds);
                }

            }
            if (filterData.DeviceIds != null && filterData.DeviceIds.Count > 0)
            {
                filterQuery &= tables.Devices.Id.In(filterData.DeviceIds);
            }
            if (filterData.UserIdForPermissionFiltering.HasValue)
            {
                var tUserRoles = new UserAllRolesQuery(filterData.UserIdForPermissionFiltering.Value);
                filterQuery &= Exists(SqQueryBuilder
                    .SelectOne()
                    .From(tUserRoles)
                    .Where(GetAllowedDevicesQueryPredicateBySecRole(tUserRoles.SecurityRoleId,
                                                                    tables.Devices.Id,
                                                                    tables.Devices.DeviceTypeId))); ;
            }
            // The tree is first converted with DeviceFilterExpressionBuilder against these tables,
            // then checked against the condition limit, and then rewritten.
            if (filterData.SearchQuery is not null)
            {
                var exprBuilder = new DeviceFilterExpressionBuilder(tables);
                var filterQueryFromSearchQuery = (ExprBoolean)filterData.SearchQuery.Accept(exprBuilder);

                // The count is read from the builder after the visit, so the limit applies to the
                // whole tree; exceeding SavedSearchesService.MaxSearchConditionsAllowed throws
                // InvalidArgumentException with MaxFilterConditionsPerSearchExceeded.
                if (exprBuilder.GetConditionsCount() > SavedSearchesService.MaxSearchConditionsAllowed)
                {
                    throw new InvalidArgumentException(ErrorCode.MaxFilterConditionsPerSearchExceeded,
                        "Device Search has exceeded the conditions limit");
                }
                
                // Without a user id, roles are null and group path predicates skip their per-group
                // permission checks.
                var userRoles = filterData.UserIdForPermissionFiltering.HasValue ?
                    new UserAllRolesQuery(filterData.UserIdForPermissionFiltering.Value) : null;

                // Rewrites column references that the converter left generic, such as state
                // properties and group paths, into EXISTS subqueries over the real tables.
                var filterQueryWithPredicates = UpdateExpression(filterQueryFromSearchQuery, tables, GetSynonyms, userRoles);

                filterQuery &= filterQueryWithPredicates;
            }
            return filterQuery;
        }

        /// <summary>
        /// True when any of the user's roles has a Devices permission with access level other than
        /// None, or is assigned to this group or one of its ancestors through the group closure.
        /// With null roles it returns EXISTS(SELECT 1), which is always true.
        /// </summary>
        public static ExprBoolean GetGroupPermissionsPredicate(Int32TableColumn groupId, UserAllRolesQuery tUserRoles) {
            if (tUserRoles is null) {
                return Exists(SqQueryBuilder.SelectOne());
            }

            var tDeviceGroupSecurityRoles = AllTables.GetSecurityRoleDeviceGroups();
            var tDeviceGroupClosure = AllTables.GetDeviceGroupClosure();
            var tRolePermissions = AllTables.GetRolePermissions();

            return Exists(SqQueryBuilder
                .SelectOne()
                .From(tUserRoles)
                .Where(Exists(SqQueryBuilder
                    .SelectOne()
                    .From(tRolePermissions)
                    .Where(
                        tRolePermissions.RoleId == tUserRoles.SecurityRoleId &
                        tRolePermissions.PermissionType == RolePermissionType.Devices &
                        tRolePermissions.AccessLevel != AccessLevel.None))
                    | Exists(SqQueryBuilder
                    .SelectOne()
                    .From(tDeviceGroupClosure)
                    .InnerJoin(tDeviceGroupSecurityRoles, on: tDeviceGroupSecurityRoles.DeviceGroupId == tDeviceGroupClosure.ParentId)
                    .Where(
                        tDeviceGroupSecurityRoles.SecurityRoleId == tUserRoles.SecurityRoleId &
                        tDeviceGroupClosure.Id == groupId))));
        }

        /// <summary>
        /// Walks the whole predicate tree and rewrites each predicate in four checks: state
        /// property columns, group_path columns, adapter-name comparisons and Status text. Each
        /// check re-tests the node's type, so a later rewrite runs only if the earlier result is
        /// still a predicate.
        /// </summary>
        public static ExprBoolean UpdateExpression(ExprBoolean filterQuery, PrimaryTables tables, Func<string, List<string>> GetSynonyms, UserAllRolesQuery userRoles)
        {
            return (ExprBoolean)filterQuery.SyntaxTree().Modify(node =>
            {
                if (node is ExprPredicate nodePredicate)
                {
                    // Predicates on a column whose name contains # become EXISTS lookups over
                    // stored property or state values; other predicates pass through unchanged.
                    node = FixDeviceStatePropertyPredicate(nodePredicate, tables, GetSynonyms);
                }

                if (node is ExprPredicate nodePredicateForGroupPath)
                {
                    // Predicates on group_path become group-hierarchy lookups, checked against the
                    // user's roles when roles are given.
                    node = FixGroupPathPropertyPredicate(nodePredicateForGroupPath, tables, userRoles);
                }

                if (node is ExprPredicate predicate)
                {
                    var tProtocolAdapters = tables.ProtocolAdapters;
                    // ReferenceEquals limits the match to adapter name columns built on this
                    // tables instance; when one is found, the instance must also be connected, as
                    // with the gateway item in the flat search.
                    if (predicate.SyntaxTree().Descendants().Any(c => c is NullableStringTableColumn column &&
                                                                             ReferenceEquals(column.Table, tProtocolAdapters) &&
                                                                             column.ColumnName == tProtocolAdapters.Name.ColumnName))
                    {
                        var and = tables.ProtocolInstances.IsConnected == true;
                        // Returns at once, so the Status rewrite below is not applied to this
                        // node.
                        return predicate & and;
                    }

                }

                // A Status column compared with a text literal has the literal replaced by a
                // number, so users can type a status name.
                if (node is ExprPredicateLeftRight predicateLeftRight)
                {
                    if (predicateLeftRight.Left is ExprColumn column &&
                        column.ColumnName.Name == "Status" &&
                        predicateLeftRight.Right is ExprStringLiteral stringLiteral)
                    {
                        return predicateLeftRight.SyntaxTree().Modify(n =>
                        {
                            if (n is ExprStringLiteral l)
                            {
                                // Substring match on lowercase enum names, where later matches win
                                // and no match leaves -100. Example: "oper" gives 3, and "e"
                                // matches all three names and also gives 3.
                                var res = -100;

                                if (DeviceStatus.Device.ToString().ToLower().Contains(l.Value.ToLower()))
                                {
                                    res = 1;
                                }

                                if (DeviceStatus.Reported.ToString().ToLower().Contains(l.Value.ToLower()))
                                {
                                    res = 2;
                                }

                                if (DeviceStatus.Operational.ToString().ToLower().Contains(l.Value.ToLower()))
                                {
                                    res = 3;
                                }
                                return SqQueryBuilder.Literal(res);
                            }
                            else
                            {
                                return n;
                            }
                        });
                    }
                }
                return node;
            });
        }

        /// <summary>
        /// Takes the first column name in the predicate; only names containing # are rewritten, and
        /// only when a synonym lookup is available.
        /// </summary>
        private static ExprPredicate FixDeviceStatePropertyPredicate(ExprPredicate predicate, PrimaryTables tables, Func<string, List<string>> GetSynnonyms)
        {
            var str = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;
            if (str == null || !str.Contains("#") || GetSynnonyms == null)
                return predicate;
            // A device group stored property becomes an EXISTS over that property's values for
            // this device, with every column in the predicate replaced by the value column.
            if (StoredProperty.CheckIsDeviceGroupStoredPropertyId(str))
            {
                var tSp = AllTables.GetStoredProperties();
                var viewValue = new StoredPropertyDeviceGroupDeviceValueQuery();
                var filterClause = (ExprBoolean)predicate.SyntaxTree().Modify(n =>
                {
                    if (n is ExprColumn)
                    {
                        return viewValue.Value;
                    }
                    else
                    {
                        return n;
                    }
                });
                return SqQueryBuilder.Exists(SqQueryBuilder
                .SelectOne()
                .From(tSp)
                .InnerJoin(viewValue, on: viewValue.StoredPropertyId == tSp.Id)
                .Where(tSp.PropertyId == str
                    & viewValue.DeviceId == tables.Devices.Id
                    & filterClause));
            }

            var tStates = AllTables.GetDeviceStateProperties();
            var tStatesValues = AllTables.GetDeviceStateValues();
            // For each synonym returned for the name, the predicate is copied with its column
            // replaced by the state value and limited to rows of that property name; a device
            // matches when any synonym matches (OR).
            var synFilter = GetSynnonyms(str).Select(searchKey =>
                                {
                                    var stateFilterClause = predicate.SyntaxTree().Modify(n =>
                                    {
                                        if (n is ExprColumn)
                                        {
                                            return tStatesValues.Value;
                                        }
                                        else
                                        {
                                            return n;
                                        }
                                    });
                                    // The nested CASE tests the value only on rows whose name
                                    // already matches, returning 1 or 0, and comparing with 1
                                    // turns it back into a condition.
                                    return tStates.Name == searchKey & 1 == SqQueryBuilder.Case().When(tStates.Name == searchKey).Then(SqQueryBuilder.Case().When((ExprBoolean)stateFilterClause).Then(1).Else(0)).Else(0);
                                });
            var syn = synFilter.JoinAsOr();
            // Correlated to the outer device by DeviceId, so the result is one boolean per device.
            return SqQueryBuilder.Exists(SqQueryBuilder
                .SelectOne()
                .From(tStatesValues)
                .InnerJoin(tStates, on: tStates.Id == tStatesValues.PropertyId)
                .Where(tStatesValues.DeviceId == tables.Devices.Id
                    & syn));
        }
        /// <summary>
        /// Turns a condition on group_path into a check of the device's group hierarchy. The path
        /// comes from a LIKE pattern, or from the right side of = or &lt;&gt;.
        /// </summary>
        private static ExprBoolean FixGroupPathPropertyPredicate(ExprPredicate predicate, PrimaryTables tables, UserAllRolesQuery userRoles)
        {
            var str = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;
            if (str?.Equals("group_path") != true)
            {
                return predicate;
            };
            string path = "";
            bool isExactMatchSearch = false;
            bool isLookUp = false;
            bool isExactNotMatchSearch = false;
            bool isSpecialCharacter = false;
            // For LIKE, a pattern not starting with % must start at a root group (isLookUp), and a
            // pattern not ending with % must end at the device's own group (isSpecialCharacter).
            if (predicate is ExprLike likePredecate)
            {
                path = likePredecate.Pattern.Value;

                if (path[0] != '%')
                {
                    isLookUp = true;
                }
                if (path[path.Length - 1] != '%')
                {
                    isSpecialCharacter = true;
                }
            }

            // Equality is an exact path from a root down to the device's own group.
            if (predicate is ExprBooleanEq equalPredeicate)
            {
                path = ((ExprStringLiteral)equalPredeicate.Right).Value;
                isExactMatchSearch = true;
            }

            // Not-equal is built as the exact match and negated at the end.
            if (predicate is ExprBooleanNotEq notEqualPredeicate)
            {
                path = ((ExprStringLiteral)notEqualPredeicate.Right).Value;
                isExactMatchSearch = true;
                isExactNotMatchSearch = true;
            }

            // Splits the path into group names after trimming % from both ends and dropping empty
            // parts. Example: "%a/b%" gives ["a", "b"].
            var groups = path.Trim('%').Split("/").Where(x => !String.IsNullOrEmpty(x)).ToArray();
            // A path with no names yields a constant: true for a LIKE or not-equal on "/", and
            // false in every other case.
            if(groups.Count() == 0)
            {
                if(path.Trim('%').Equals("/") && (isExactMatchSearch == false || isExactNotMatchSearch == true))
                {
                    return Literal(true) == Literal(true);
                }

                return Literal(true) == Literal(false);
            }

            var oTables = AllTables.GetDeviceInDeviceGroups();
            var oTablesClosure = AllTables.GetDeviceGroupClosure();
            var tGroups = AllTables.GetDeviceGroups();

            var sqQueryBuilder = SqQueryBuilder
                .SelectOne()
                .From(tGroups);
            ExprBoolean eBool = null;
            // Each name matches one level: the first against a group, and each later name against
            // a child joined by ParentId, so names must be consecutive parent and child levels.
            for (int i = 0; i < groups.Length; i++) {
                var current = groups[i];
                var isFirst = (i == 0);
                var isLast = (i == groups.Length - 1);

                // For LIKE, the first name gets a leading % unless anchored at a root, and the
                // last name gets a trailing % unless anchored at the device's group. Example: the
                // single name in "%a%" becomes "%a%".
                if (isFirst && !isExactMatchSearch && !isLookUp) {
                    current = "%" + current;
                }

                if (isLast && !isExactMatchSearch && !isSpecialCharacter) {
                    current = current + "%";
                }
                if (isFirst)
                {
                    // An exact search requires the first name to be a root group (ParentId NULL)
                    // matched by equality; a LIKE search uses LIKE on the first name and requires
                    // a root only when isLookUp is set.
                    eBool = isExactMatchSearch ?
                            GetGroupPermissionsPredicate(tGroups.Id, userRoles) & tGroups.GroupName == current &
                             SqQueryBuilder.IsNull(tGroups.ParentId) :
                            GetGroupPermissionsPredicate(tGroups.Id, userRoles) & (ExprBoolean)SqQueryBuilder.Like(tGroups.GroupName, current);
                    if (isLookUp)
                    {
                        eBool &= SqQueryBuilder.IsNull(tGroups.ParentId);
                    }
                }
                else
                {
                    var tGroups2 = AllTables.GetDeviceGroups();
                    sqQueryBuilder = sqQueryBuilder
                        .InnerJoin(tGroups2, on: tGroups2.ParentId == tGroups.Id);


                    // The permission check is applied to each joined level; only the
                    // last segment of a like search is matched with LIKE, the rest by equality.
                    eBool &= isLast && !isExactMatchSearch ?
                            GetGroupPermissionsPredicate(tGroups2.Id, userRoles) & (ExprBoolean)SqQueryBuilder.Like(tGroups2.GroupName, current) :
                            GetGroupPermissionsPredicate(tGroups2.Id, userRoles) & (ExprBoolean)(tGroups2.GroupName == current);

                    // Later levels chain from this group, so after the loop tGroups is the group
                    // matched by the last name.
                    tGroups = tGroups2;
                }
            }

            // The device must be in a group whose closure row links it to the last matched group.
            // Exact and end-anchored searches require the device's own group to be that group;
            // otherwise any group under it counts.
            var res = Exists(SqQueryBuilder
                .SelectOne()
                .From(oTables)
                .InnerJoin(oTablesClosure, on: oTablesClosure.Id == oTables.DeviceGroupId)
                .Where(Exists(sqQueryBuilder.Where(eBool
                    & (isExactMatchSearch | isSpecialCharacter ?
                            oTables.DeviceGroupId == tGroups.Id : 
                            oTablesClosure.ParentId == tGroups.Id)))
                    & oTables.DeviceId == tables.Devices.Id));

            // For not-equal the EXISTS is negated, so devices with no group membership also pass.
            return isExactNotMatchSearch ? !res : res;
        }

        /// <summary>
        /// Two AND-ed parts. First, the role has a Devices permission with access level other than
        /// None, or the device is in a group whose closure ancestor is assigned to the role.
        /// Second, the role has no device type assignments, or the device's type falls under an
        /// assigned type through the type closure. A device with a NULL type passes the second part
        /// only when the role has no type assignments.
        /// </summary>
        public static ExprBoolean GetAllowedDevicesQueryPredicateBySecRole(ExprColumn roleId, Int32TableColumn deviceId, NullableInt32TableColumn deviceTypeId) {
            var oTables = AllTables.GetSecurityRoleDeviceGroups();
            var oTables2 = AllTables.GetDeviceInDeviceGroups();
            var oTables3 = AllTables.GetDeviceGroupClosure();
            var oTables4 = AllTables.GetRolePermissions();
            var oTables6 = AllTables.GetSecurityRoleDeviceTypes();
            var oTables7 = AllTables.GetDeviceTypeClosure();

            return (
                    Exists(SqQueryBuilder
                .SelectOne()
                .From(oTables4)
                .Where(
                    oTables4.RoleId == roleId & oTables4.PermissionType == RolePermissionType.Devices &
                    oTables4.AccessLevel != AccessLevel.None
                    )) |
                    Exists(SqQueryBuilder.SelectOne()
                    .From(oTables2)
                    .InnerJoin(oTables3, on: oTables3.Id == oTables2.DeviceGroupId)
                    .InnerJoin(oTables, on: oTables.DeviceGroupId == oTables3.ParentId)
                    .Where(
                        oTables2.DeviceId == deviceId &
                        oTables.SecurityRoleId == roleId
                    )
                ))
                & (!Exists(SqQueryBuilder
                .SelectOne()
                .From(oTables6)
                .Where(oTables6.SecurityRoleId == roleId))
                    |
                    Exists(SqQueryBuilder
                    .SelectOne()
                    .From(oTables6)
                    .InnerJoin(oTables7, on: oTables7.ParentId == oTables6.DeviceTypeId)
                    .Where(oTables7.Id == deviceTypeId & oTables6.SecurityRoleId == roleId)
                    )
                );
        }

        /// <summary>
        /// True when any of the user's roles has a Devices permission with access level other than
        /// None, or is assigned to this device type or one of its ancestor types through the type
        /// closure. With null roles it returns EXISTS(SELECT 1), which is always true.
        /// </summary>
        public static ExprBoolean GetDeviceTypesPermissionsPredicate(Int32TableColumn deviceTypeId, UserAllRolesQuery tUserRoles)
        {
            if (tUserRoles is null)
            {
                return Exists(SqQueryBuilder.SelectOne());
            }

            var tRolePermissions = AllTables.GetRolePermissions();
            var tDeviceTypeSecurityRoles = AllTables.GetSecurityRoleDeviceTypes();
            var tDeviceTypeClosure = AllTables.GetDeviceTypeClosure();

            return Exists(SqQueryBuilder
                .SelectOne()
                .From(tUserRoles)
                .Where(Exists(SqQueryBuilder
                    .SelectOne()
                    .From(tRolePermissions)
                    .Where(
                        tRolePermissions.RoleId == tUserRoles.SecurityRoleId &
                        tRolePermissions.PermissionType == RolePermissionType.Devices &
                        tRolePermissions.AccessLevel != AccessLevel.None))
                    | Exists(SqQueryBuilder
                    .SelectOne()
                    .From(tDeviceTypeClosure)
                    .InnerJoin(tDeviceTypeSecurityRoles, on: tDeviceTypeSecurityRoles.DeviceTypeId == tDeviceTypeClosure.ParentId)
                    .Where(
                        tDeviceTypeSecurityRoles.SecurityRoleId == tUserRoles.SecurityRoleId &
                        tDeviceTypeClosure.Id == deviceTypeId))));
        }
        /// <summary>
        /// Only the first synonym selects the field, compared in lower case; an item with no
        /// synonyms, an empty first synonym or an empty value yields null and is skipped.
        /// </summary>
        private static ExprBoolean GetWhereClauseForDeviceSearch(PrimaryTables tables, DeviceSearchQueryExpression queryItem)
        {
             if (queryItem.FieldNameSynonyms.Count == 0 || 
                 String.IsNullOrEmpty(queryItem.FieldNameSynonyms[0]) || 
                 String.IsNullOrEmpty(queryItem.Value))
            {
                return null;
            }
            var key = queryItem.FieldNameSynonyms[0];
            switch (key.ToLower())
            {
                case "name":
                   return MakeStringCompareClause(tables.Devices.Name, queryItem.Value, queryItem.Operation);
                case "type":
                case "devicetypename":
                    return MakeStringCompareClause(tables.DeviceTypes.Name, queryItem.Value, queryItem.Operation);
                case "description":
                    return MakeStringCompareClause(tables.Devices.Description, queryItem.Value, queryItem.Operation);
                case "active_protocol":
                case "protocol":
                case "protocolname":
                    return MakeStringCompareClause(tables.ProtocolDefinitions.Name, queryItem.Value, queryItem.Operation);
                case "gateway":
                case "protocoladaptername":
                    // The gateway name must match and the instance must be connected, as in the
                    // tree search.
                    return MakeStringCompareClause(tables.ProtocolAdapters.Name, queryItem.Value, queryItem.Operation) &
                           MakeOrdinalCompareClause(tables.ProtocolInstances.IsConnected, true, DeviceFilterOperation.Equal);
                case "instance":
                case "protocolinstancename":
                    return MakeStringCompareClause(tables.ProtocolInstances.Name, queryItem.Value, queryItem.Operation);
                case "device_approval_date":
                    return MakeDateTimeCompareClause(tables.Devices.ApprovalDate, queryItem.Value, queryItem.Operation, queryItem.ValueType);
                case "last_update":
                    return MakeDateTimeCompareClause(tables.Devices.LastUpdate, queryItem.Value, queryItem.Operation, queryItem.ValueType);
                case "last_seen_time":
                    return MakeDateTimeCompareClause(tables.Devices.LastSeenTime, queryItem.Value, queryItem.Operation, queryItem.ValueType);
                case "last_connection_check_time":
                    return MakeDateTimeCompareClause(tables.Devices.LastConnectionCheckTime, queryItem.Value, queryItem.Operation, queryItem.ValueType);
                case "last_connection_update_time":
                    return MakeDateTimeCompareClause(tables.Devices.LastConnectionUpdateTime, queryItem.Value, queryItem.Operation, queryItem.ValueType);
                case "device_discovery_date":
                    return MakeDateTimeCompareClause(tables.Devices.DiscoverDate, queryItem.Value, queryItem.Operation, queryItem.ValueType);
                case "activeipaddress":
                    return MakeStringCompareClause(tables.Devices.ActiveIpAddress, queryItem.Value, queryItem.Operation);
                case "flag":
                    // Same name-to-number mapping as the Status rewrite: substring match, later
                    // matches win, -100 when none match.
                    var flag = -100;

                    if (DeviceStatus.Device.ToString().ToLower().Contains(queryItem.Value.ToLower()))
                    {
                        flag = 1;
                    }

                    if (DeviceStatus.Reported.ToString().ToLower().Contains(queryItem.Value.ToLower()))
                    {
                        flag = 2;
                    }

                    if (DeviceStatus.Operational.ToString().ToLower().Contains(queryItem.Value.ToLower()))
                    {
                        flag = 3;
                    }

                    // Any operation other than Equal is treated as not-equal.
                    return queryItem.Operation != DeviceFilterOperation.Equal ? tables.Devices.Status != flag : tables.Devices.Status == flag;
                case "device_connection_status":
                    // The lowercased text is compared as a literal against the stored status
                    // column using the ordinal operators.
                    return MakeOrdinalCompareClause(tables.Devices.ConnectionStatus, queryItem.Value.ToLower(), queryItem.Operation);
                case "device_compliance_status":
                    return MakeOrdinalCompareClause(tables.Devices.ComplianceStatus, queryItem.Value.ToLower(), queryItem.Operation);
                // Names containing # are treated as device properties and searched over all
                // synonyms; any other unknown name adds no condition.
                default:
                    if (key.Contains("#"))
                    {
                        return BuildDeviceEavFilter(tables, queryItem);
                    }
                    return null;
            }
        }

        /// <summary>
        /// Maps a lowercase field name to its column. Any other name becomes an unqualified column
        /// carrying the name unchanged, which the group_path and # checks in UpdateExpression later
        /// match by that name.
        /// </summary>
        public static ExprValue GetOriginalColumnName(PrimaryTables tables, string name)
        {
            switch (name.ToLower())
            {
                case "name":
                    return tables.Devices.Name;
                case "type":
                case "devicetypename":
                    return tables.DeviceTypes.Name;
                case "description":
                    return tables.Devices.Description;
                case "active_protocol":
                case "protocol":
                case "protocolname":
                    return tables.ProtocolDefinitions.Name;
                case "gateway":
                case "protocoladaptername":
                    return tables.ProtocolAdapters.Name;
                case "instance":
                case "protocolinstancename":
                    return tables.ProtocolInstances.Name;
                case "device_approval_date":
                    return tables.Devices.ApprovalDate;
                case "last_update":
                    return tables.Devices.LastUpdate;
                case "last_seen_time":
                    return tables.Devices.LastSeenTime;
                case "last_connection_check_time":
                    return tables.Devices.LastConnectionCheckTime;
                case "last_connection_update_time":
                    return tables.Devices.LastConnectionUpdateTime;
                case "device_discovery_date":
                    return tables.Devices.DiscoverDate;
                case "activeipaddress":
                    return tables.Devices.ActiveIpAddress;
                case "device_connection_status":
                    return tables.Devices.ConnectionStatus;
                case "device_compliance_status":
                    return tables.Devices.ComplianceStatus;
                case "flag":
                    return tables.Devices.Status;
                case "new_firmware_available":
                    return tables.Devices.NewFirmwareAvailable;
                default:
                    return new ExprColumn(null, new ExprColumnName(name));
            }
        }

        /// <summary>
        /// EXISTS over this device's state values where, for any synonym, the value of the property
        /// with that name satisfies the item's comparison.
        /// </summary>
        private static ExprBoolean BuildDeviceEavFilter(PrimaryTables tables, DeviceSearchQueryExpression queryItem)
        {

            var tStates = AllTables.GetDeviceStateProperties();
            var tStatesValues = AllTables.GetDeviceStateValues();
            var synFilters = queryItem.FieldNameSynonyms.Select(searchKey =>
            {
                // The comparison is built once per synonym from the same value, operation and
                // type.
                var stateFilterClause = MakeEavCompareClause(tStatesValues.Value, queryItem.Value, queryItem.Operation, queryItem.ValueType);
                return tStates.Name == searchKey & 1 == SqQueryBuilder.Case().When(tStates.Name == searchKey).Then(SqQueryBuilder.Case().When(stateFilterClause).Then(1).Else(0)).Else(0);
            });
            var syn = synFilters.JoinAsOr();
            return SqQueryBuilder.Exists(SqQueryBuilder
                .SelectOne()
                .From(tStatesValues)
                .InnerJoin(tStates, on: tStates.Id == tStatesValues.PropertyId)
                .Where(tStatesValues.DeviceId == tables.Devices.Id
                    & syn));
        }

        /// <summary>
        /// Chooses the comparison by value type: Common compares as text, Date and DateTime compare
        /// by date difference, and other types compare ordinally with a converted value.
        /// </summary>
        private static ExprBoolean MakeEavCompareClause(ExprColumn key, string value, DeviceFilterOperation op, DeviceFieldValueType type)
        {
            switch (type)
            {
                case DeviceFieldValueType.Common:
                    return MakeStringCompareClause(key, value, op);
                case DeviceFieldValueType.Date:
                case DeviceFieldValueType.DateTime:
                    return MakeDateTimeCompareClause(key, value, op, type);
                default:
                    return MakeOrdinalCompareClause(key, WrapEavComparedValue(value, type), op);
            }
        }

        /// <summary>
        /// Builds a text comparison; LIKE operations escape the value, while equality compares the
        /// raw value.
        /// </summary>
        private static ExprBoolean MakeStringCompareClause(ExprColumn key, string value, DeviceFilterOperation op)
        {
            // Wraps each [, _ and % in brackets so they match literally in LIKE. Example: "5%_x"
            // becomes "5[%][_]x"; a regex timeout throws RegexMatchTimeoutException.
            string EscapeLikePatterns(string clause)
            {
                return Regex
                        .Replace(clause, @"([\[_%])", match => "[" + match.Value + "]", RegexOptions.None,
                            TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));
            }

            switch (op)
            {
                case DeviceFilterOperation.Contains:
                    return SqQueryBuilder.Like(key, "%" + EscapeLikePatterns(value) + "%");

                case DeviceFilterOperation.NotContains:
                    return !SqQueryBuilder.Like(key, "%" + EscapeLikePatterns(value) + "%");

                case DeviceFilterOperation.StartsWith:
                    return SqQueryBuilder.Like(key, EscapeLikePatterns(value) + "%");

                case DeviceFilterOperation.NotStartsWith:
                    return !SqQueryBuilder.Like(key, EscapeLikePatterns(value) + "%");

                case DeviceFilterOperation.EndsWith:
                    return SqQueryBuilder.Like(key, "%" + EscapeLikePatterns(value));

                case DeviceFilterOperation.NotEndsWith:
                    return !SqQueryBuilder.Like(key, "%" + EscapeLikePatterns(value));

                case DeviceFilterOperation.Equal:
                    return key == value;

                case DeviceFilterOperation.NotEqual:
                    return key != value;

                // Operations such as Less or Greater are not supported for text and throw.
                default:
                    throw new Exception("Unsupported operation");
            }
        }

        /// <summary>
        /// Date compares at day precision and DateTime at minute precision; any other value type
        /// throws.
        /// </summary>
        private static ExprBoolean MakeDateTimeCompareClause(ExprColumn column, string value, DeviceFilterOperation operation, DeviceFieldValueType valueType)
        {
            string precision;
            switch (valueType)
            {
                case DeviceFieldValueType.Date:
                    precision = "day";
                    break;
                case DeviceFieldValueType.DateTime:
                    precision = "minute";
                    break;
                default:
                    throw new Exception($"Incorrect date value type: {valueType}");
            }
            
            return MakeDateTimeDiffCompareClause(column, value, precision, operation);
        }

        /// <summary>
        /// The value is parsed with DateTime.TryParse, so its format follows the current culture,
        /// and text that cannot be parsed throws ArgumentException.
        /// </summary>
        private static ExprBoolean MakeDateTimeDiffCompareClause(ExprValue column, string value, string precision, DeviceFilterOperation operation)
        {
            if (!DateTime.TryParse(value, out var dateTimeValue))
            {
                throw new ArgumentException($"Could not parse string '{value}' as datetime", nameof(value));
            }

            // DATEDIFF(precision, value, column) is the column minus the value in whole units, and
            // it is compared with 0. Example: at day precision, a column one day after the value
            // gives 1, so Greater holds and Equal fails.
            return MakeOrdinalCompareClause(
                SqQueryBuilder.ScalarFunctionSys("DATEDIFF", SqQueryBuilder.UnsafeValue(precision), dateTimeValue, column), 
                0, 
                operation);
        }

        /// <summary>
        /// Supports the six ordinal comparisons; any text-pattern operation throws
        /// ArgumentException.
        /// </summary>
        private static ExprBoolean MakeOrdinalCompareClause(ExprValue column, ExprValue value, DeviceFilterOperation op)
        {
            switch (op)
            {
                case DeviceFilterOperation.Equal:
                    return column == value;
                case DeviceFilterOperation.NotEqual:
                    return column != value;
                case DeviceFilterOperation.Less:
                    return column < value;
                case DeviceFilterOperation.LessOrEqual:
                    return column <= value;
                case DeviceFilterOperation.Greater:
                    return column > value;
                case DeviceFilterOperation.GreaterOrEqual:
                    return column >= value;
                default:
                    throw new ArgumentException($"Comparison operation is not supported for ordinal types: {op}", nameof(op));
            }
        }

        /// <summary>
        /// Number values are parsed with double.TryParse in the current culture; text that cannot
        /// be parsed throws.
        /// </summary>
        private static ExprValue WrapEavComparedValue(string value, DeviceFieldValueType type)
        {
            switch (type)
            {
                case DeviceFieldValueType.Number:

                    if (double.TryParse(value, out var val))
                    {
                        // A value with a fractional part is sent as a plain literal, while a whole
                        // value is wrapped in a cast to Double. Example: "2.5" stays a literal,
                        // while "3" becomes a cast of 3.
                        return (val % 1) != 0 ? (ExprValue)val : SqQueryBuilder.Cast(val, SqQueryBuilder.SqlType.Double);
                    }
                    throw new Exception("Could not parse '" + value + "' as number");
                case DeviceFieldValueType.Common:
                    return value;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, "Unknown value type");
            }
        }

        /// <summary>
        /// Adds ORDER BY items for each sort field in order, adding joins for property fields that
        /// map to no fixed column.
        /// </summary>
        private static ExprSelect AddOrderBy(PrimaryTables tables, ExprQuerySpecification query, IReadOnlyList<string> searchFields, bool asc, IDevicePropertyTypeResolver propertyTypeResolver)
        {
            var sortItems = new List<ExprOrderByItem>();

            foreach (string searchField in searchFields)
            {
                if (String.IsNullOrEmpty(searchField))
                {
                    continue;
                }
                ExprValue sortColumn = FixSortField(tables, searchField);
                // A field with no fixed column and no # gives a null column, which adds no sort
                // item.
                if (sortColumn is null && searchField.Contains("#"))
                {
                    if (StoredProperty.CheckIsDeviceGroupStoredPropertyId(searchField))
                    {
                        // Stored property sorting uses inner joins, so only devices that have a
                        // value for that stored property remain in the result.
                        var viewValue = new StoredPropertyDeviceGroupDeviceValueQuery();
                        var tStates = AllTables.GetStoredProperties();
                        sortColumn = viewValue.Value;
                        query = query
                            .WithInnerJoin(viewValue, on: viewValue.DeviceId == tables.Devices.Id)
                            .WithInnerJoin(tStates, on: tStates.Id == viewValue.StoredPropertyId & tStates.PropertyId == searchField);
                    }
                    else
                    {
                        // State property sorting uses left joins, so devices without that property
                        // stay in the result with a NULL sort value.
                        var tStatesValues = AllTables.GetDeviceStateValues();
                        var tStates = AllTables.GetDeviceStateProperties();
                        sortColumn = tStatesValues.Value;
                        query = query
                            .WithLeftJoin(tStates, on: tStates.Name == searchField)
                            .WithLeftJoin(tStatesValues, on: tStatesValues.DeviceId == tables.Devices.Id & tStatesValues.PropertyId == tStates.Id);
                    }
                }
                AddSortingBasedOnType(sortItems, sortColumn, searchField, asc, propertyTypeResolver);
            }
            // OFFSET and FETCH need an ORDER BY, so Id in the requested direction is used when no
            // field produced a sort item.
            if (sortItems.Count < 1)
            {
                sortItems.Add(asc ? SqQueryBuilder.Asc(tables.Devices.Id) : SqQueryBuilder.Desc(tables.Devices.Id));
            }

            return query.AddOrderBy(sortItems);
        }

        /// <summary>
        /// Maps list sort names, in both camelCase and synthetic# form, to columns or expressions,
        /// and returns null for anything unknown.
        /// </summary>
        private static ExprValue FixSortField(PrimaryTables tables, string sortField)
        {
            if (String.IsNullOrEmpty(sortField))
            {
                return null;
            }

            // Sorting by group name uses a scalar subquery that takes the device's alphabetically
            // first group name (ROW_NUMBER ordered by name, Num = 1). A device without groups gets
            // NULL.
            if (sortField == "synthetic#group_name")
            {
                var tDeviceInDeviceGroups = AllTables.GetDeviceInDeviceGroups();
                var tDeviceGroups = AllTables.GetDeviceGroups();
                var numColumn = SqQueryBuilder.Column("Num");
                var queryAlias = SqQueryBuilder.TableAlias();

                var query = SqQueryBuilder
                    .Select(
                        SqQueryBuilder.RowNumber().OverOrderBy(tDeviceGroups.GroupName).As(numColumn),
                        tDeviceGroups.GroupName)
                    .From(tDeviceGroups)
                    .InnerJoin(tDeviceInDeviceGroups, on: tDeviceInDeviceGroups.DeviceGroupId == tDeviceGroups.Id)
                    .Where(tDeviceInDeviceGroups.DeviceId == tables.Devices.Id)
                    .As(queryAlias);

                return SqQueryBuilder.ValueQuery(SqQueryBuilder
                    .Select(tDeviceGroups.GroupName.WithSource(queryAlias))
                    .From(query)
                    .Where(numColumn.WithSource(queryAlias) == 1));
            }

            switch (sortField)
            {
                case "name":
                case "synthetic#device_name":
                    return tables.Devices.Name;
                case "discoverDate":
                    return tables.Devices.DiscoverDate;
                case "deviceTypeName":
                case "synthetic#device_type_name":
                    return tables.DeviceTypes.Name;
                case "protocolInstanceName":
                case "synthetic#protocol_instance_name":
                    return tables.ProtocolInstances.Name;
                case "protocolAdapterName":
                case "synthetic#protocol_adapter_name":
                    return tables.ProtocolAdapters.Name;
                case "status":
                case "synthetic#device_status":
                    return tables.Devices.Status;
                case "protocolName":
                case "synthetic#protocol_name":
                    return tables.ProtocolDefinitions.Name;
                case "approvalDate":
                    return tables.Devices.ApprovalDate;
                case "activeIpAddress":
                case "synthetic#active_ip_address":
                    return tables.Devices.ActiveIpAddress;
                case "lastSeenTime":
                case "synthetic#last_seen_time":
                    return tables.Devices.LastSeenTime;
                case "lastUpdate":
                    return tables.Devices.LastUpdate;
                case "connectionStatus":
                    return tables.Devices.ConnectionStatus;
                case "lastConnectionCheckTime":
                    return tables.Devices.LastConnectionCheckTime;
                case "lastConnectionUpdateTime":
                    return tables.Devices.LastConnectionUpdateTime;
                case "synthetic#compliance_status":
                case "complianceStatus":
                    return tables.Devices.ComplianceStatus;
                case "newFirmwareAvailable":
                case "synthetic#new_firmware_available":
                    return tables.Devices.NewFirmwareAvailable;
            }
            return null;
        }


        /// <summary>
        /// SUM(x) OVER () with no partition or order, so every row gets the sum over the whole
        /// result, computed before TOP applies.
        /// </summary>
        private static IExprSelecting SumOver(ExprValue argument)
        {
            return SqQueryBuilder.AnalyticFunction("SUM", new[] { argument }, new ExprOver(null, null, null));
        }

        /// <summary>
        /// The enum name, lowercased, is inserted as the DATEDIFF date part. Example:
        /// DateAddDatePart.Month becomes month.
        /// </summary>
        private static IExprSelecting DateDiff(DateAddDatePart interval, ExprValue start, ExprValue end)
        {
            return SqQueryBuilder.ScalarFunctionSys("DATEDIFF", SqQueryBuilder.UnsafeValue(interval.ToString().ToLower()),
                start, end);
        }

        /// <summary>
        /// Adds two sort keys per field: a 1/0 flag for NULL first, then the value itself. In
        /// ascending order NULLs come last, and in descending order they come first.
        /// </summary>
        private static void AddSortingBasedOnType(List<ExprOrderByItem> sortItems, ExprValue sortColumn, string searchField, bool asc, IDevicePropertyTypeResolver propertyTypeResolver)
        {
            if (sortColumn is not null)
            {
                var orderByExpr = SqQueryBuilder.Case().When(SqQueryBuilder.IsNull(sortColumn)).Then(1).Else(0);

                sortItems.Add(asc ? SqQueryBuilder.Asc(orderByExpr) : SqQueryBuilder.Desc(orderByExpr));

                string convertType = null;
                if (propertyTypeResolver is not null)
                {
                    // Integer property types sort through decimal(20,0), which holds the full
                    // ulong range, and floating types through float. Then "10" sorts after "9"
                    // instead of before it as text would.
                    var propType = propertyTypeResolver.GetProfilePropertyTypeById(searchField);

                    switch (propType)
                    {
                        case PropertyType.Byte:
                        case PropertyType.Int:
                        case PropertyType.Long:
                        case PropertyType.Short:
                        case PropertyType.UInt:
                        case PropertyType.ULong:
                        case PropertyType.UShort:
                            convertType = "decimal(20,0)";
                            break;

                        case PropertyType.Float:
                        case PropertyType.Double:
                            convertType = "float";
                            break;
                    }
                }

                // Without a numeric type, or without a resolver, the column is sorted as stored.
                if (convertType is not null)
                {
                    var convertExpr = SqQueryBuilder.ScalarFunctionSys("Try_convert", SqQueryBuilder.UnsafeValue(convertType), sortColumn);
                    sortItems.Add(asc ? SqQueryBuilder.Asc(convertExpr) : SqQueryBuilder.Desc(convertExpr));
                }
                else
                {
                    sortItems.Add(asc ? SqQueryBuilder.Asc(sortColumn) : SqQueryBuilder.Desc(sortColumn));
                }
            }
        }
    }
}
