using System.Text.RegularExpressions;
using SqExpress;
using SqExpress.QueryBuilders;
using SqExpress.QueryBuilders.Case;
using SqExpress.QueryBuilders.Select;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Value;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SqModels;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using SqExpress.Syntax.Functions;
using SqExpress.Syntax.Functions.Known;
using SqExpress.Syntax.Type;

namespace Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders
{
    public class DeviceDataQueryBuilder
    {
        /// <summary>
        /// Filter input for device queries whose search is a flat list of field conditions. In
        /// GetDevicesFilter a null flag or a null or empty list means "no restriction" for that
        /// criterion. IncludeSubGroups and IncludeDevicesWithoutGroup are read only when GroupIds
        /// has entries, and IncludeSubTypes only when DeviceTypeIds has entries.
        /// </summary>
        public class FilterData
        {
            public FilterData(bool? approved,
                bool? deleted,
                IReadOnlyList<DeviceSearchQueryExpression> searchQuery,
                IReadOnlyList<int> groupIds,
                bool includeSubGroups,
                IReadOnlyList<int> deviceTypeIds,
                bool includeSubTypes,
                int? userIdForPermissionFiltering,
                bool includeDevicesWithoutGroup,
                IReadOnlyList<int> deviceIds)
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
            /// Each item becomes its own condition and all of them are ANDed together. An item with
            /// no field synonyms, an empty first synonym, an empty value or an unknown non-'#'
            /// field adds no condition, so it does not narrow the result.
            /// </summary>
            public IReadOnlyList<DeviceSearchQueryExpression> SearchQuery { get; }

            public IReadOnlyList<int> GroupIds { get; }

            public bool IncludeSubGroups { get; }

            /// <summary>
            /// Null matches both approved and unapproved devices; true or false adds an equality
            /// test on the device's Approved column.
            /// </summary>
            public bool? Approved { get; }

            public bool? Deleted { get; }

            public IReadOnlyList<int> DeviceTypeIds { get; }

            public bool IncludeSubTypes { get; }

            /// <summary>
            /// When true, devices that belong to no group at all are ORed into the group condition,
            /// so they pass alongside the members of the requested groups.
            /// </summary>
            public bool IncludeDevicesWithoutGroup { get; }

            /// <summary>
            /// When set, a device is kept only if at least one role of this user passes
            /// GetAllowedDevicesQueryPredicateBySecRole for that device.
            /// </summary>
            public int? UserIdForPermissionFiltering { get; }

            public IReadOnlyList<int> DeviceIds { get; }
        }

        /// <summary>
        /// Same filter input as FilterData, except that the search is an expression tree rather
        /// than a list. That tree is visited by DeviceFilterExpressionBuilder, its condition count
        /// is checked against a limit, and it is rewritten by UpdateExpression before being ANDed
        /// to the other criteria.
        /// </summary>
        public class FilterQueryTreeData
        {
            public FilterQueryTreeData(bool? approved,
                bool? deleted,
                FilterExBoolBase? searchQuery,
                IReadOnlyList<int> groupIds,
                bool includeSubGroups,
                IReadOnlyList<int> deviceTypeIds,
                bool includeSubTypes,
                int? userIdForPermissionFiltering,
                bool includeDevicesWithoutGroup,
                IReadOnlyList<int> deviceIds)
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
            /// Null means no search condition. Otherwise the tree's Accept result is cast to
            /// ExprBoolean, so the visitor must produce a boolean expression at the root.
            /// </summary>
            public FilterExBoolBase? SearchQuery { get; }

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
        /// Derived table with a single Value column that lists the non-null values of one named
        /// property, restricted to devices that pass the filter. There is one row per matching
        /// value row, not one per device, and devices without a value add no rows. A row counts
        /// toward the aggregates only if its device satisfies the correlated EXISTS that
        /// CreateQuery builds.
        /// </summary>
        private class StatePropertySource : DerivedTableBase
        {
            private readonly string propertyName;

            /// <summary>
            /// String column named "Value". Every aggregation in this class reads the property
            /// value through it, and the cast chosen in CreateQuery decides whether it holds text
            /// or a number.
            /// </summary>
            public ExprColumn Value { get; }

            private readonly FilterQueryTreeData filterData;

            /// <summary>
            /// Null keeps the stored text. A type casts each value, so Min, Max and the bucket
            /// range tests compare numbers instead of strings.
            /// </summary>
            private readonly ExprType castType;

            /// <summary>
            /// Passed to GetDevicesFilter so that '#' conditions in the search tree can expand to
            /// all synonyms of a property name.
            /// </summary>
            private Func<string, List<string>> GetSynonyms;

            internal StatePropertySource(
                string propertyName,
                FilterQueryTreeData filterData,
                ExprType castType,
                Func<string, List<string>> GetSynnonyms,
                Alias alias = default)
                : base(alias)
            {
                this.filterData = filterData;
                this.castType = castType;
                this.propertyName = propertyName;
                this.GetSynonyms = GetSynnonyms;
                this.Value = CreateStringColumn(nameof(this.Value));
            }

            /// <summary>
            /// Chooses between two sources by property id: values of a stored device-group
            /// property, or device state values looked up by property name. Both branches drop null
            /// values and keep a row only when an EXISTS over the primary join finds that row's
            /// device passing the filter. Correlating on the device id is what ties the filter to
            /// each value row.
            /// </summary>
            protected override IExprSubQuery CreateQuery()
            {
                if (StoredProperty.CheckIsDeviceGroupStoredPropertyId(this.propertyName))
                {
                    var sp = new StoredPropertyDeviceGroupDeviceValueQuery(default);
                    var pt = new PrimaryTables();
                    var tsp = AllTables.GetStoredProperties();
                    // The EXISTS selects the constant 1 from the full device join, because the
                    // filter may reference the type, adapter, instance or protocol tables. The
                    // added Devices.Id == sp.DeviceId test correlates it to the current
                    // stored-property row.
                    var andExists = SqQueryBuilder.Exists(
                        DeviceDataQueryBuilder.GetDeviceTablesPrimaryJoin(pt, new ExprValue[] { 1 }).Where((DeviceDataQueryBuilder.GetDevicesFilter(pt, this.filterData, this.GetSynonyms)) & (pt.Devices.Id == sp.DeviceId))
                    );

                    // With a cast type, the cast sits inside a CASE on the property id and gives
                    // NULL for any other property. The cast is therefore only applied to values of
                    // the requested property, even though the WHERE already narrows to it.
                    return SqQueryBuilder.Select(
                            (this.castType == null ? (ExprValue)sp.Value : SqQueryBuilder.Case().When(tsp.PropertyId == propertyName)
                                .Then(SqQueryBuilder.Cast(sp.Value, this.castType))
                                .Else(SqQueryBuilder.Null)).As(this.Value)
                        )
                        .From(sp)
                        .InnerJoin(tsp, tsp.Id == sp.StoredPropertyId)
                        .Where(SqQueryBuilder.IsNotNull(sp.Value) & (tsp.PropertyId == this.propertyName) & andExists)
                        .Done();
                }


                // State values are joined to their property definitions by PropertyId and matched
                // on the property Name, not on an id.
                var tProps = AllTables.GetDeviceStateProperties();
                var tVals = AllTables.GetDeviceStateValues();
                var pts = new PrimaryTables();
                var existsBoolean = SqQueryBuilder.Exists(
                DeviceDataQueryBuilder.GetDeviceTablesPrimaryJoin(pts, new ExprValue[] { 1 }).Where(DeviceDataQueryBuilder.GetDevicesFilter(pts, this.filterData, this.GetSynonyms) & (pts.Devices.Id == tVals.DeviceId))
                );

                // Without a cast type the raw value column is aliased to Value; otherwise it is
                // cast to castType first.
                return SqQueryBuilder.Select(
                        (this.castType == null ? tVals.Value : SqQueryBuilder.Cast(tVals.Value, this.castType)).As(this.Value)
                    )
                    .From(tVals)
                    .InnerJoin(tProps, tProps.Id == tVals.PropertyId)
                    .Where((tProps.Name == this.propertyName) &
                           SqQueryBuilder.IsNotNull(tVals.Value) &
                           existsBoolean)
                    .Done();
            }
        }

        /// <summary>
        /// One set of table objects shared by a query's select list, joins, filter and reader.
        /// Reader delegates and column predicates compare against these exact instances, so code
        /// that builds or reads a query must use the same PrimaryTables object throughout.
        /// </summary>
        public class PrimaryTables
        {
            internal PrimaryTables()
            {
                this.Devices = AllTables.GetDevices();
                this.DeviceTypes = AllTables.GetDeviceTypes();
                this.ProtocolAdapters = AllTables.GetProtocolAdapters();
                this.ProtocolInstances = AllTables.GetProtocolInstances();
                this.ProtocolDefinitions = AllTables.GetProtocolDefinitions();
                this.DeviceTypeClosure = AllTables.GetDeviceTypeClosure();
            }

            public TblProtocolDefinitions ProtocolDefinitions { get; }

            public TblProtocolInstances ProtocolInstances { get; }

            public TblProtocolAdapters ProtocolAdapters { get; }

            public TblDeviceTypes DeviceTypes { get; }

            public TblDevices Devices { get; }

            public TblDeviceTypeClosure DeviceTypeClosure { get; }
        }

        /// <summary>
        /// Histogram of a date-valued state property, counting values by how many intervals lie
        /// between them and now. The steps are: values from StatePropertySource, then TRY_CONVERT
        /// to datetime2, then DATEDIFF to now, then group and count, then the first take groups
        /// ordered by difference, each carrying the total over all groups. For example, with the
        /// Day interval a value from yesterday lands in DateDiff 1 and one from today in 0.
        /// </summary>
        public static IExprQuery GetStatePropertyGroupByDateDiff(
            string propertyId,
            DateTimeOffset now,
            DateAddDatePart interval,
            int take,
            FilterQueryTreeData filterData,
            Func<string, List<string>> GetSynonyms,
            out Func<ISqDataRecordReader, (int DateDiff, int Count, int TotalCount)> reader)
        {
            var sps = new StatePropertySource(propertyId, filterData, null, GetSynonyms);
            // These column objects are used both as aliases in the SQL and by the reader delegate,
            // so the names in the result and in the reader always match.
            var countColl = CustomColumnFactory.Int32("Count");
            var totalCountColl = CustomColumnFactory.Int32("TotalCount");
            var dateDiffColl = CustomColumnFactory.Int32("DateDiff");

            // now.LocalDateTime turns the offset into the local time zone of the machine building
            // the query. TRY_CONVERT gives NULL for text that is not a date, which makes the
            // DATEDIFF NULL as well.
            var sqDateDiffQuery = SqQueryBuilder.Select(DateDiff(interval, SqQueryBuilder.ScalarFunctionSys("TRY_CONVERT", SqQueryBuilder.UnsafeValue("datetime2"), sps.Value), now.LocalDateTime)
                        .As(dateDiffColl))
                        .From(sps)
                        .Where(sps.Value != DateTimeOffset.MinValue.UtcDateTime.ToString("O"))
                        .As(SqQueryBuilder.TableAlias());

            var sqGroupByQuery = SqQueryBuilder.Select(dateDiffColl,
                    SqQueryBuilder.CountOne().As(countColl))
                    .From(sqDateDiffQuery)
                    .Where(SqQueryBuilder.IsNotNull(dateDiffColl))
                    .GroupBy(dateDiffColl)
                    .As(SqQueryBuilder.TableAlias());

            // SUM(Count) OVER () is computed over every grouped row before TOP keeps the first
            // take. For example, with groups (0:5), (1:3), (2:2) and take 2, the rows are (0,5,10)
            // and (1,3,10).
            var res = SqQueryBuilder.SelectTop(take, dateDiffColl, countColl, SumOver(countColl).As(totalCountColl))
                    .From(sqGroupByQuery)
                    .OrderBy(dateDiffColl)
                    .Done();

            // The reader reads by column name, so it is only valid for rows of the query returned
            // here.
            reader = r => (dateDiffColl.Read(r), countColl.Read(r), totalCountColl.Read(r));
            return res;
        }

        /// <summary>
        /// Frequency table of one property's distinct values: each value with its count, limited to
        /// the take most frequent, plus the total count of all values. For example, values a,a,b
        /// with take 1 give ("a", 2, 3).
        /// </summary>
        public static IExprQuery GetStatePropertyGroupByCount(
            string propertyId,
            FilterQueryTreeData filterData,
            int take,
            Func<string, List<string>> GetSynonyms,
            out Func<ISqDataRecordReader, (string Value, int Count, int TotalCount)> reader)
        {
            var sps = new StatePropertySource(propertyId, filterData, null, GetSynonyms);
            var countColl = CustomColumnFactory.Int32("Count");
            var totalCountColl = CustomColumnFactory.Int32("TotalCount");
            var valueColl = CustomColumnFactory.String("Value");
            // Groups directly on the derived table's Value column and renames it "Value" in the
            // grouped subquery.
            var subQuery = SqQueryBuilder.Select(sps.Value.As(valueColl), SqQueryBuilder.CountOne().As(countColl))
                    .From(sps)
                    .GroupBy(sps.Value)
                    .As(SqQueryBuilder.TableAlias());
            // WithSource requalifies the columns with the grouped subquery's alias, because the
            // outer select can only see that derived table. The window total covers every group,
            // including those that TOP cuts off.
            var res = SqQueryBuilder.SelectTop(take, valueColl.WithSource(subQuery.Alias), countColl.WithSource(subQuery.Alias),
                    SumOver(countColl.WithSource(subQuery.Alias)).As(totalCountColl))
                    .From(subQuery)
                    .OrderBy(SqQueryBuilder.Desc(countColl))
                    .Done();
            reader = r => (valueColl.Read(r), countColl.Read(r), totalCountColl.Read(r));
            return res;
        }

        /// <summary>
        /// Counts values of a numeric state property in take consecutive buckets of width step,
        /// beginning at start, and returns one row with one SUM column per bucket in bucket order.
        /// Values are cast to type before comparison. For example, start 0, step 10 and take 3 give
        /// [0,10), [10,20) and [20,30); a value of 35 falls in no bucket and is not counted.
        /// </summary>
        public static IExprQuery GetDecimalStatePropertyDistribution(
            string propertyId,
            FilterQueryTreeData filterData,
            int take,
            decimal start,
            decimal step,
            ExprType type,
            Func<string, List<string>> GetSynonyms)
        {
            var tDeviceStates = new StatePropertySource(propertyId, filterData, type, GetSynonyms);
            var selects = new List<IExprSelecting>(take);
            for (int i = 0; i < take; i++)
            {
                var currStart = start + i * step;
                var currEnd = start + (i + 1) * step;
                // The interval is half-open (start inclusive, end exclusive), so a value exactly
                // on a boundary such as 10 lands only in the higher bucket.
                ExprBoolean condition = currStart <= tDeviceStates.Value & tDeviceStates.Value < currEnd;
                // SUM(CASE WHEN in-bucket THEN 1 ELSE 0) counts the rows of one bucket within the
                // single aggregate row.
                selects.Add(SqQueryBuilder.Sum(SqQueryBuilder.Case().When(condition).Then(1).Else((ExprValue)0)));
            }

            return SqQueryBuilder.Select(selects).From(tDeviceStates).Done();
        }

        /// <summary>
        /// Same bucket counting as GetDecimalStatePropertyDistribution, with bucket edges computed
        /// in double arithmetic instead of decimal.
        /// </summary>
        public static IExprQuery GetDoubleStatePropertyDistribution(
            string propertyId,
            FilterQueryTreeData filterData,
            int take,
            double start,
            double step,
            ExprType type,
            Func<string, List<string>> GetSynonyms)
        {
            var tDeviceStates = new StatePropertySource(propertyId, filterData, type, GetSynonyms);
            var selects = new List<IExprSelecting>(take);
            for (int i = 0; i < take; i++)
            {
                var currStart = start + i * step;
                var currEnd = start + (i + 1) * step;
                ExprBoolean condition = currStart <= tDeviceStates.Value & tDeviceStates.Value < currEnd;
                selects.Add(SqQueryBuilder.Sum(SqQueryBuilder.Case().When(condition).Then(1).Else((ExprValue)0)));
            }

            return SqQueryBuilder.Select(selects).From(tDeviceStates).Done();
        }

        /// <summary>
        /// Min, max, distinct count and row count of a property's values after casting them to
        /// decimal with precision 38 and scale 0. The query has no GROUP BY, so it always returns
        /// exactly one row.
        /// </summary>
        public static IExprQuery GetDecimalStatePropertyStat(
            string propertyId,
            FilterQueryTreeData filterData,
            Func<string, List<string>> GetSynonyms,
            out Func<ISqDataRecordReader, (decimal Min, decimal Max, int CountDis, int Count)> reader)
        {
            var tStateData = new StatePropertySource(propertyId, filterData, SqQueryBuilder.SqlType.Decimal(new DecimalPrecisionScale(38, 0)), GetSynonyms);
            var cMin = CustomColumnFactory.NullableDecimal("Min");
            var cMax = CustomColumnFactory.NullableDecimal("Max");
            var cCountDistinct = CustomColumnFactory.Int32("CountDis");
            var cCount = CustomColumnFactory.Int32("Count");

            var res = SqQueryBuilder.Select(SqQueryBuilder.Min(tStateData.Value).As(cMin),
                    SqQueryBuilder.Max(tStateData.Value).As(cMax),
                    SqQueryBuilder.CountDistinct(tStateData.Value).As(cCountDistinct),
                    SqQueryBuilder.CountOne().As(cCount))
                    .From(tStateData).Done();

            // Over an empty set MIN and MAX give NULL, and the reader turns that into 0. Count is
            // 0 in that case, which tells the caller the zeros are not real values.
            reader = r => (cMin.Read(r) ?? 0, cMax.Read(r) ?? 0, cCountDistinct.Read(r), cCount.Read(r));

            return res;
        }


        /// <summary>
        /// Double counterpart of GetDecimalStatePropertyStat: values are cast to the double SQL
        /// type, and NULL min or max are read as 0.
        /// </summary>
        public static IExprQuery GetDoubleStatePropertyStat(
            string propertyId,
            FilterQueryTreeData filterData,
            Func<string, List<string>> GetSynonyms,
            out Func<ISqDataRecordReader, (double Min, double Max, int CountDis, int Count)> reader)
        {
            var tStateData = new StatePropertySource(propertyId, filterData, SqQueryBuilder.SqlType.Double, GetSynonyms);
            var cMin = CustomColumnFactory.NullableDouble("Min");
            var cMax = CustomColumnFactory.NullableDouble("Max");
            var cCountDistinct = CustomColumnFactory.Int32("CountDis");
            var cCount = CustomColumnFactory.Int32("Count");

            var res = SqQueryBuilder.Select(SqQueryBuilder.Min(tStateData.Value).As(cMin),
                    SqQueryBuilder.Max(tStateData.Value).As(cMax),
                    SqQueryBuilder.CountDistinct(tStateData.Value).As(cCountDistinct),
                    SqQueryBuilder.CountOne().As(cCount))
                    .From(tStateData).Done();

            reader = r => (cMin.Read(r) ?? 0, cMax.Read(r) ?? 0, cCountDistinct.Read(r), cCount.Read(r));

            return res;
        }

        /// <summary>
        /// Groups devices by how many intervals lie between a date column of the device join and
        /// now. It returns the first take buckets, nearest first, each with the total across all
        /// buckets. Devices whose column is NULL are excluded by the IsNotNull added to the filter.
        /// </summary>
        public static IExprQuery GetQueryGroupByDateDiff(
            Func<PrimaryTables, TableColumn> groupByColumnProvider,
            DateTimeOffset now,
            DateAddDatePart interval,
            int take,
            FilterQueryTreeData filterData,
            Func<string, List<string>> GetSynonyms,
            out Func<ISqDataRecordReader, (int DateDiff, int Count, int TotalCount)> reader)
        {
            var tables = new PrimaryTables();
            var groupByColumn = groupByColumnProvider(tables);
            var dateDiffColl = CustomColumnFactory.Int32("DateDiff");
            var countColl = CustomColumnFactory.Int32("Count");
            var totalCountColl = CustomColumnFactory.Int32("TotalCount");
            var deviceFilter = GetDevicesFilter(tables, filterData, GetSynonyms)
                               & SqQueryBuilder.IsNotNull(groupByColumn);

            IExprSelecting dateDiffFunction;
            // For calendar-sized intervals the comparison uses calendar dates in now's own offset
            // rather than timestamps. That way a day, week, month or year boundary falls at the
            // caller's local midnight.
            if (interval == DateAddDatePart.Day || interval == DateAddDatePart.Week || interval == DateAddDatePart.Month || interval == DateAddDatePart.Year)
            {
                // The offset in whole minutes, for example 120 for +02:00. SWITCHOFFSET shifts the
                // column into that offset before CONVERT keeps only its date.
                var utfOffsetMinutes = (int)now.Offset.TotalMinutes;
                // now.DateTime is the clock time in now's own offset, so .Date is the caller's
                // calendar day, not the UTC one. For example, a column value of 23:30 UTC seen
                // with a +02:00 offset becomes 01:30 on the following day and is counted on that
                // day.
                var nowUtfDate = now.DateTime.Date;

                var groupByDiffValue = SqQueryBuilder.ScalarFunctionSys("CONVERT", SqQueryBuilder.UnsafeValue("date"),
                SqQueryBuilder.ScalarFunctionSys("SWITCHOFFSET", groupByColumn, utfOffsetMinutes));

                dateDiffFunction = DateDiff(interval, groupByDiffValue, nowUtfDate);
            } else{
                // Shorter intervals compare the raw column with now, including its offset, so no
                // truncation to dates happens.
                dateDiffFunction = DateDiff(interval, groupByColumn, now);
            }

            // The join's select list holds only the difference column, and the filtered rows
            // become a derived table for grouping.
            var tDevices = GetDeviceTablesPrimaryJoin(tables, new IExprSelecting[]
                {
                    dateDiffFunction.As(dateDiffColl),
                })
                .Where(deviceFilter)
                .As(SqQueryBuilder.TableAlias());

            var query1 = SqQueryBuilder.Select(dateDiffColl, SqQueryBuilder.CountOne().As(countColl))
                    .From(tDevices)
                    .GroupBy(dateDiffColl)
                    .As(SqQueryBuilder.TableAlias());

            // Ascending DateDiff puts the current interval (0) first, so TOP keeps the most recent
            // buckets.
            var res = SqQueryBuilder.SelectTop(take, dateDiffColl, countColl, SumOver(countColl).As(totalCountColl))
                    .From(query1)
                    .OrderBy(dateDiffColl)
                    .Done();

            reader = r => (dateDiffColl.Read(r), countColl.Read(r), totalCountColl.Read(r));
            return res;
        }

        /// <summary>
        /// Groups filtered devices by one column of the join and returns the take largest groups
        /// with their counts and the total. extraFilter is optional and gets the same table objects
        /// as the grouping column.
        /// </summary>
        public static IExprQuery GetQueryGroupBy(
            Func<PrimaryTables, TableColumn> groupByColumnProvider,
            Func<PrimaryTables, ExprBoolean> extraFilter,
            int take,
            bool includeNull,
            FilterQueryTreeData filterData,
            Func<string, List<string>> GetSynonyms,
            out Func<ISqDataRecordReader, (
        string Value,
        int Count,
        int TotalCount)> reader)
        {
            var tables = new PrimaryTables();
            var groupByColumn = groupByColumnProvider(tables);
            var countColl = CustomColumnFactory.Int32("Count");
            var totalCountColl = CustomColumnFactory.Int32("TotalCount");
            var deviceFilter = GetDevicesFilter(tables, filterData, GetSynonyms);

            // When includeNull is false, devices whose grouping column is NULL are filtered out.
            // Otherwise they form a single NULL group, as SQL GROUP BY puts all NULLs together.
            if (!includeNull)
            {
                deviceFilter &= SqQueryBuilder.IsNotNull(groupByColumn);
            }

            if (extraFilter != null)
            {
                deviceFilter &= extraFilter(tables);
            }

            // The grouping and COUNT(1) happen in the same select as the join, so every group row
            // already carries its count.
            var tDevices = GetDeviceTablesPrimaryJoin(tables, new IExprSelecting[] { groupByColumn, SqQueryBuilder.CountOne().As(countColl) })
                .Where(deviceFilter)
                .GroupBy(groupByColumn)
                .As(SqQueryBuilder.TableAlias());

            // groupByColumn.WithSource points the base table column at the derived alias. The
            // outer select sees it under the same column name, and the reader depends on that
            // name.
            var res = SqQueryBuilder.SelectTop(take, groupByColumn.WithSource(tDevices.Alias), countColl.WithSource(tDevices.Alias),
                                        SumOver(countColl.WithSource(tDevices.Alias)).As(totalCountColl))
                    .From(tDevices)
                    .OrderBy(SqQueryBuilder.Desc(countColl.WithSource(tDevices.Alias)))
                    .Done();

            // ReadAsString reads the grouping column by name as text, whatever its SQL type.
            reader = r => (groupByColumn.ReadAsString(r), countColl.Read(r), totalCountColl.Read(r));
            return res;
        }

        /// <summary>
        /// One page of devices for a flat search. The select list is the device DTO columns
        /// followed by the ExtraFields aliases. The steps are: filter, then ORDER BY (which may add
        /// joins for '#' sort fields), then OFFSET/FETCH with skip and take.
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
            var columns = SqDeviceEfDto.GetColumns(tables.Devices).Combine(ExtraFields.GetColumns(tables));

            var deviceFilter = GetDevicesFilter(tables, filterData);

            var query = GetDeviceTablesPrimaryJoin(tables, columns)
                .Where(deviceFilter)
                .Done();

            var resultQuery = AddOrderBy(tables, query, sortByFields, sortAsc, propertyTypeResolver).AddOffsetFetch(skip, take);

            // The reader closes over the same tables instance so that SqDeviceEfDto.Read and
            // ExtraFields.Read look up the column names that were selected.
            reader = r => ReadDevice(r, tables);

            return resultQuery;
        }

        /// <summary>
        /// Same paging query as the flat overload, but filtered by the search tree; GetSynonyms
        /// expands '#' property names inside it.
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
            var columns = SqDeviceEfDto.GetColumns(tables.Devices).Combine(ExtraFields.GetColumns(tables));

            var deviceFilter = GetDevicesFilter(tables, filterData, GetSynonyms);

            var query = GetDeviceTablesPrimaryJoin(tables, columns)
                .Where(deviceFilter)
                .Done();

            var resultQuery = AddOrderBy(tables, query, sortByFields, sortAsc, propertyTypeResolver).AddOffsetFetch(skip, take);

            reader = r => ReadDevice(r, tables);

            return resultQuery;
        }

        /// <summary>
        /// Yields two statements that must run in this order: delete every closure row, then insert
        /// the rows of the recursive type-relation CTE. If the delete is skipped, the insert adds
        /// rows on top of the existing ones. The method is an iterator, so each statement is only
        /// built when the caller enumerates to it.
        /// </summary>
        public static IEnumerable<IExprExec> GetDeviceTypeClosureUpdateQueries()
        {
            var tables = new PrimaryTables();

            yield return SqQueryBuilder.Delete(tables.DeviceTypeClosure).All();

            var tClosure = AllTables.GetDeviceTypeClosure();
            var cte = new DeviceTypeClosure.CteTypeRelation();

            // A NULL parent from the CTE is stored as 0 through ISNULL, so ParentId in the closure
            // table is never NULL.
            var select = SqQueryBuilder
                .InsertInto(tClosure, tClosure.Id, tClosure.ParentId, tClosure.Depth)
                .From(SqQueryBuilder.Select(cte.Id, SqQueryBuilder.IsNull(cte.ParentId, 0), cte.Depth)
                    .From(cte)
                );

            yield return select;
        }

        /// <summary>
        /// Maps one result row to a Device by combining the base device columns with the aliased
        /// columns of the left-joined tables. Integer status columns are cast straight to their
        /// enums. Protocol is always created and its Name may be null, while the adapter and
        /// instance objects depend on their joined names.
        /// </summary>
        private static Device ReadDevice(ISqDataRecordReader r, PrimaryTables tables)
        {
            var d = SqDeviceEfDto.Read(r, tables.Devices);
            var extraFields = ExtraFields.Read(r, tables);
            var res = new Device
            {
                Id = d.Id,
                ProtocolAdapterId = d.ProtocolAdapterId,
                ProtocolId = d.ProtocolId,
                ProtocolInstanceId = d.ProtocolInstanceId,
                Description = d.Description,
                DeviceTypeId = d.DeviceTypeId,
                Name = d.Name,
                DiscoverDate = d.DiscoverDate,
                Approved = d.Approved,
                Deleted = d.Deleted,
                Protocol = new ProtocolDefinition
                {
                    Name = extraFields.ProtocolDefinitionsName,
                },
                Status = (DeviceStatus)d.Status,
                ActiveIpAddress = d.ActiveIpAddress,
                ConnectionStatus = (ConnectionStatus)d.ConnectionStatus,
                LastUpdate = d.LastUpdate,
                LastSeenTime = d.LastSeenTime,
                ApprovalDate = d.ApprovalDate,
                LastConnectionCheckTime = d.LastConnectionCheckTime,
                LastConnectionUpdateTime = d.LastConnectionUpdateTime,
                ComplianceStatus = (ComplianceStatus)d.ComplianceStatus,
                NewFirmwareAvailable = d.NewFirmwareAvailable
            };

            // A device without an adapter gets NULL adapter columns from the left join, so
            // ProtocolAdapter stays unset. A NULL IsConnected is read as false.
            if (!string.IsNullOrEmpty(extraFields.ProtocolAdaptersName))
            {
                res.ProtocolAdapter = new ProtocolAdapter
                {
                    Name = extraFields.ProtocolAdaptersName,
                    IsConnected = extraFields.ProtocolAdaptersIsConnected.GetValueOrDefault()
                };
            }

            if (!string.IsNullOrEmpty(extraFields.ProtocolInstancesName))
            {
                var protocolInstance = new ProtocolInstance
                {
                    Name = extraFields.ProtocolInstancesName,
                };

                // The adapter link object and the instance's IsConnected are filled only when the
                // instance carries a ProtocolToProtocolAdapterId. Otherwise IsConnected keeps its
                // default value.
                if (extraFields.ProtocolToProtocolAdapterId.HasValue)
                {
                    protocolInstance.ProtocolToProtocolAdapter = new ProtocolToProtocolAdapter();
                    protocolInstance.ProtocolToProtocolAdapterId = extraFields.ProtocolToProtocolAdapterId;
                    protocolInstance.IsConnected = extraFields.ProtocolInstancesIsConnected.GetValueOrDefault();
                }

                res.ProtocolInstance = protocolInstance;
            }

            return res;
        }

        /// <summary>
        /// Joins every device to its type, adapter, instance and protocol definition. All four are
        /// LEFT JOINs, so a device missing any of them stays in the result with NULLs in that
        /// table's columns. The builder is returned without a WHERE so that callers add their own
        /// filter, and the same join also serves as the body of correlated EXISTS checks.
        /// </summary>
        private static IQuerySpecificationBuilderJoin GetDeviceTablesPrimaryJoin(PrimaryTables tables, IReadOnlyList<IExprSelecting> columns)
        {
            var query = SqQueryBuilder.Select(columns)
                .From(tables.Devices)
                .LeftJoin(tables.DeviceTypes, tables.DeviceTypes.Id == tables.Devices.DeviceTypeId)
                .LeftJoin(tables.ProtocolAdapters, tables.ProtocolAdapters.Id == tables.Devices.ProtocolAdapterId)
                .LeftJoin(tables.ProtocolInstances, tables.ProtocolInstances.Id == tables.Devices.ProtocolInstanceId)
                .LeftJoin(tables.ProtocolDefinitions, tables.ProtocolDefinitions.Id == tables.Devices.ProtocolId);

            return query;
        }

        /// <summary>
        /// Builds the WHERE condition for the flat filter by ANDing each criterion that applies
        /// onto a value that starts as null. If no criterion applies, null is returned. The group,
        /// permission and search conditions are correlated subqueries on tables.Devices.Id.
        /// </summary>
        private static ExprBoolean GetDevicesFilter(PrimaryTables tables, FilterData filterData)
        {
            ExprBoolean filterQuery = null;

            if (filterData.Approved.HasValue)
            {
                filterQuery &= tables.Devices.Approved == filterData.Approved.Value;
            }

            if (filterData.Deleted.HasValue)
            {
                filterQuery &= tables.Devices.Deleted == filterData.Deleted.Value;
            }

            // There are four group cases: with subgroups, the closure table matches a membership
            // in any group whose closure row lists a requested id as its ParentId; without
            // subgroups, only direct membership counts. In both cases IncludeDevicesWithoutGroup
            // ORs in devices that have no membership row at all.
            if (filterData.GroupIds != null && filterData.GroupIds.Count > 0)
            {
                var tDeviceInDeviceGroups = AllTables.GetDeviceInDeviceGroups();

                if (filterData.IncludeSubGroups)
                {
                    var tDeviceGroupsClosure = AllTables.GetDeviceGroupClosure();

                    if (filterData.IncludeDevicesWithoutGroup)
                    {
                        // The left EXISTS finds memberships under the requested groups, and the
                        // NOT EXISTS accepts devices with no group membership.
                        filterQuery &= SqQueryBuilder.Exists(
                                           SqQueryBuilder.SelectOne()
                                               .From(tDeviceGroupsClosure)
                                               .InnerJoin(tDeviceInDeviceGroups, tDeviceInDeviceGroups.DeviceGroupId == tDeviceGroupsClosure.Id)
                                               .Where((tDeviceGroupsClosure.ParentId.In(filterData.GroupIds) &
                                                       (tDeviceInDeviceGroups.DeviceId == tables.Devices.Id)))) |
                                       !SqQueryBuilder.Exists(
                                           SqQueryBuilder.SelectOne()
                                               .From(tDeviceInDeviceGroups)
                                               .Where(tDeviceInDeviceGroups.DeviceId == tables.Devices.Id));
                    }
                    else
                    {
                        filterQuery &= SqQueryBuilder.Exists(
                                           SqQueryBuilder.SelectOne().From(tDeviceGroupsClosure)
                                               .InnerJoin(tDeviceInDeviceGroups, tDeviceInDeviceGroups.DeviceGroupId == tDeviceGroupsClosure.Id)
                                               .Where(tDeviceGroupsClosure.ParentId.In(filterData.GroupIds) &
                                                      (tDeviceInDeviceGroups.DeviceId == tables.Devices.Id)));
                    }
                }
                else if (filterData.IncludeDevicesWithoutGroup)
                {
                    filterQuery &= SqQueryBuilder.Exists(
                                       SqQueryBuilder.SelectOne()
                                           .From(tDeviceInDeviceGroups)
                                           .Where(tDeviceInDeviceGroups.DeviceGroupId.In(filterData.GroupIds) &
                                                  (tDeviceInDeviceGroups.DeviceId == tables.Devices.Id))) |
                                   !SqQueryBuilder.Exists(
                                       SqQueryBuilder.SelectOne()
                                           .From(tDeviceInDeviceGroups)
                                           .Where((tDeviceInDeviceGroups.DeviceId == tables.Devices.Id)));
                }
                else
                {
                    filterQuery &= SqQueryBuilder.Exists(
                        SqQueryBuilder.SelectOne()
                            .From(tDeviceInDeviceGroups)
                            .Where((tDeviceInDeviceGroups.DeviceGroupId.In(filterData.GroupIds)) &
                                   (tDeviceInDeviceGroups.DeviceId == tables.Devices.Id)));
                }
            }

            // With subtypes, the device's joined type must have a closure row whose ParentId is a
            // requested type. Without them, the type id must be in the list. A device with no type
            // has a NULL DeviceTypes.Id and fails both tests.
            if (filterData.DeviceTypeIds != null && filterData.DeviceTypeIds.Count > 0)
            {
                if (filterData.IncludeSubTypes)
                {
                    var tDeviceTypeClosure = AllTables.GetDeviceTypeClosure();

                    filterQuery &= SqQueryBuilder.Exists(
                        SqQueryBuilder.SelectOne().From(tDeviceTypeClosure)
                            .Where((tDeviceTypeClosure.ParentId.In(filterData.DeviceTypeIds)) &
                                   (tDeviceTypeClosure.Id == tables.DeviceTypes.Id)));
                }
                else
                {
                    filterQuery &= (tables.DeviceTypes.Id.In(filterData.DeviceTypeIds));
                }
            }

            if (filterData.DeviceIds != null && filterData.DeviceIds.Count > 0)
            {
                filterQuery &= (tables.Devices.Id.In(filterData.DeviceIds));
            }

            // Keeps a device if any role returned for the user allows it, as decided by
            // GetAllowedDevicesQueryPredicateBySecRole.
            if (filterData.UserIdForPermissionFiltering.HasValue)
            {
                UserAllRolesQuery tUserRoles = new(filterData.UserIdForPermissionFiltering.Value);

                filterQuery &= SqQueryBuilder.Exists(
                    SqQueryBuilder.SelectOne().From(tUserRoles)
                        .Where(GetAllowedDevicesQueryPredicateBySecRole(
                            tUserRoles.SecurityRoleId,
                            tables.Devices.Id, tables.Devices.DeviceTypeId)));
            }

            // Conditions are added in list order. Items for which GetWhereClauseForDeviceSearch
            // returns null are skipped instead of failing the whole search.
            if (filterData.SearchQuery != null && filterData.SearchQuery.Count > 0)
            {
                foreach (var currSearchQueryItem in filterData.SearchQuery)
                {
                    var currWhereClause = GetWhereClauseForDeviceSearch(tables, currSearchQueryItem);
                    if (currWhereClause != null)
                    {
                        filterQuery &= currWhereClause;
                    }
                }
            }

            return filterQuery;
        }

        /// <summary>
        /// Tree-based counterpart of the flat GetDevicesFilter. The flag, group, type, id and
        /// permission criteria are built the same way; only the search part differs, being visited,
        /// limit-checked and rewritten by UpdateExpression before it is ANDed on.
        /// </summary>
        private static ExprBoolean GetDevicesFilter(PrimaryTables tables, FilterQueryTreeData filterData, Func<string, List<string>> GetSynonyms)
        {
            ExprBoolean filterQuery = null;

            if (filterData.Approved.HasValue)
            {
                filterQuery &= tables.Devices.Approved == filterData.Approved.Value;
            }

            if (filterData.Deleted.HasValue)
            {
                filterQuery &= tables.Devices.Deleted == filterData.Deleted.Value;
            }

            if (filterData.GroupIds != null && filterData.GroupIds.Count > 0)
            {
                var tDeviceInDeviceGroups = AllTables.GetDeviceInDeviceGroups();

                if (filterData.IncludeSubGroups)
                {
                    var tDeviceGroupsClosure = AllTables.GetDeviceGroupClosure();

                    if (filterData.IncludeDevicesWithoutGroup)
                    {
                        filterQuery &= SqQueryBuilder.Exists(
                                           SqQueryBuilder.SelectOne()
                                               .From(tDeviceGroupsClosure)
                                               .InnerJoin(tDeviceInDeviceGroups, tDeviceInDeviceGroups.DeviceGroupId == tDeviceGroupsClosure.Id)
                                               .Where((tDeviceGroupsClosure.ParentId.In(filterData.GroupIds) &
                                                       (tDeviceInDeviceGroups.DeviceId == tables.Devices.Id)))) |
                                       !SqQueryBuilder.Exists(
                                           SqQueryBuilder.SelectOne()
                                               .From(tDeviceInDeviceGroups)
                                               .Where(tDeviceInDeviceGroups.DeviceId == tables.Devices.Id));
                    }
                    else
                    {
                        filterQuery &= SqQueryBuilder.Exists(
                                           SqQueryBuilder.SelectOne().From(tDeviceGroupsClosure)
                                               .InnerJoin(tDeviceInDeviceGroups, tDeviceInDeviceGroups.DeviceGroupId == tDeviceGroupsClosure.Id)
                                               .Where(tDeviceGroupsClosure.ParentId.In(filterData.GroupIds) &
                                                      (tDeviceInDeviceGroups.DeviceId == tables.Devices.Id)));
                    }
                }
                else if (filterData.IncludeDevicesWithoutGroup)
                {
                    filterQuery &= SqQueryBuilder.Exists(
                                       SqQueryBuilder.SelectOne()
                                           .From(tDeviceInDeviceGroups)
                                           .Where(tDeviceInDeviceGroups.DeviceGroupId.In(filterData.GroupIds) &
                                                  (tDeviceInDeviceGroups.DeviceId == tables.Devices.Id))) |
                                   !SqQueryBuilder.Exists(
                                       SqQueryBuilder.SelectOne()
                                           .From(tDeviceInDeviceGroups)
                                           .Where((tDeviceInDeviceGroups.DeviceId == tables.Devices.Id)));
                }
                else
                {
                    filterQuery &= SqQueryBuilder.Exists(
                        SqQueryBuilder.SelectOne()
                            .From(tDeviceInDeviceGroups)
                            .Where((tDeviceInDeviceGroups.DeviceGroupId.In(filterData.GroupIds)) &
                                   (tDeviceInDeviceGroups.DeviceId == tables.Devices.Id)));
                }
            }

            if (filterData.DeviceTypeIds != null && filterData.DeviceTypeIds.Count > 0)
            {
                if (filterData.IncludeSubTypes)
                {
                    var tDeviceTypeClosure = AllTables.GetDeviceTypeClosure();

                    filterQuery &= SqQueryBuilder.Exists(
                        SqQueryBuilder.SelectOne().From(tDeviceTypeClosure)
                            .Where((tDeviceTypeClosure.ParentId.In(filterData.DeviceTypeIds)) &
                                   (tDeviceTypeClosure.Id == tables.DeviceTypes.Id)));
                }
                else
                {
                    filterQuery &= (tables.DeviceTypes.Id.In(filterData.DeviceTypeIds));
                }
            }

            if (filterData.DeviceIds != null && filterData.DeviceIds.Count > 0)
            {
                filterQuery &= (tables.Devices.Id.In(filterData.DeviceIds));
            }

            if (filterData.UserIdForPermissionFiltering.HasValue)
            {
                UserAllRolesQuery tUserRoles = new(filterData.UserIdForPermissionFiltering.Value);

                filterQuery &= SqQueryBuilder.Exists(
                    SqQueryBuilder.SelectOne().From(tUserRoles)
                        .Where(GetAllowedDevicesQueryPredicateBySecRole(
                            tUserRoles.SecurityRoleId,
                            tables.Devices.Id, tables.Devices.DeviceTypeId)));
            }

            if (filterData.SearchQuery != null)
            {
                var filterVisitor = new DeviceFilterExpressionBuilder(tables);
                // The count of conditions is only read after Accept, because the visitor records
                // conditions while it walks the tree.
                var deviceSearchExpression = (ExprBoolean)filterData.SearchQuery.Accept(filterVisitor);

                // If there are more than SavedSearchesService.MaxSearchConditionsAllowed
                // conditions, an InvalidArgumentException with SavedSearchConditionsLimitExceeded
                // is thrown, and no query is built.
                if (filterVisitor.GetConditionsCount() > SavedSearchesService.MaxSearchConditionsAllowed)
                {
                    throw new InvalidArgumentException(
                        ErrorCode.SavedSearchConditionsLimitExceeded,
                        "Device Search has exceeded the conditions limit");
                }

                // With no user id, the roles are null, which makes every group permission check
                // inside the group-path rewrite always true.
                UserAllRolesQuery? tUserRoles = filterData.UserIdForPermissionFiltering != null ? new UserAllRolesQuery(filterData.UserIdForPermissionFiltering.Value) : null;
                var updatedDeviceSearchExpression = UpdateExpression(deviceSearchExpression, tables, GetSynonyms, tUserRoles);

                filterQuery &= updatedDeviceSearchExpression;
            }

            return filterQuery;
        }

        /// <summary>
        /// Condition that the user's roles may see a device group. It holds if a role has the
        /// all-device-groups permission at a level other than None, or if a role is assigned to the
        /// group or to any group whose closure row lists it as an ancestor. With null roles it
        /// returns EXISTS (SELECT 1), which is always true.
        /// </summary>
        public static ExprBoolean GetGroupPermissionsPredicate(
            Int32TableColumn groupId,
            UserAllRolesQuery tUserRoles)
        {
            if (tUserRoles == null)
            {
                return SqQueryBuilder.Exists(SqQueryBuilder.SelectOne());
            }

            var tSecRolesDeviceGroups = AllTables.GetSecurityRoleDeviceGroups();
            var tDeviceGroupClosure = AllTables.GetDeviceGroupClosure();
            var tRolePermissions = AllTables.GetRolePermissions();

            return SqQueryBuilder.Exists(
                SqQueryBuilder
                    .SelectOne()
                    .From(tUserRoles)
                    .Where(
                        // check if the user has a permission (of default type 23 (view devices) and access level != 0 (None)) to the root device group (in case no device permission no access to the groups)
                        SqQueryBuilder.Exists(
                            SqQueryBuilder.SelectOne().From(tRolePermissions).Where(
                                tRolePermissions.RoleId == tUserRoles.SecurityRoleId
                                & tRolePermissions.PermissionType == (int)PermissionTypes.AccessToAllDeviceGroups
                                & tRolePermissions.AccessLevel != (int)FunctionPermissions.None)
                        )
                        |
                        // check whether the user has permission for the group itself or a parent group
                        SqQueryBuilder.Exists(
                        SqQueryBuilder.SelectOne()
                            .From(tDeviceGroupClosure)
                            .InnerJoin(tSecRolesDeviceGroups, tSecRolesDeviceGroups.DeviceGroupId == tDeviceGroupClosure.ParentId)
                            .Where(
                                (tSecRolesDeviceGroups.SecurityRoleId == tUserRoles.SecurityRoleId) &
                                (tDeviceGroupClosure.Id == groupId)
                                )
                        )
                    )
            );
        }

        /// <summary>
        /// Rewrites every node of the search condition tree. Each predicate passes, in order,
        /// through the '#' property rewrite, the group-path rewrite, the adapter-name rule and the
        /// status-literal rule. Each stage checks the node as the previous stage left it, and the
        /// two Fix methods return a predicate unchanged when it does not concern them.
        /// </summary>
        public static ExprBoolean UpdateExpression(ExprBoolean filterQuery, PrimaryTables tables, Func<string, List<string>> GetSynonyms, UserAllRolesQuery? userRoles)
        {
            return (ExprBoolean)filterQuery.SyntaxTree().Modify(node =>
            {
                //add stored property along with the device state property condition
                if (node is ExprPredicate expNode)
                {
                    node = FixDeviceStatePropertyPredicate(expNode, tables, GetSynonyms);
                }

                //change condition for group_path to correct sub query
                if (node is ExprPredicate expNode1)
                {
                    node = FixGroupPathPropertyPredicate(expNode1, tables, userRoles);
                }

                //change condition for Device profile filter with Protocol adapter connection status
                if (node is ExprPredicate expNode2)
                {
                    // The test compares the column's Table by reference, so it only fires if the
                    // tree was built on this same PrimaryTables instance. Such a predicate also
                    // requires the device's protocol instance to be connected, the same rule the
                    // flat "gateway" search applies.
                    if (expNode2.SyntaxTree().Descendants().Any(c => c is NullableStringTableColumn col && col.Table == tables.ProtocolAdapters && col.ColumnName == tables.ProtocolAdapters.Name.ColumnName))
                    {
                        ExprBooleanEq connectionStatusEquals = tables.ProtocolInstances.IsConnected == true;
                        return expNode2 & connectionStatusEquals;
                    }
                }

                //change condition for Device status
                if (node is ExprPredicateLeftRight binLogical)
                {
                    ExprColumn? col = binLogical.Left as ExprColumn;
                    if (col is not null)
                    {
                        if (col.ColumnName.Name == "Status" && binLogical.Right is ExprStringLiteral literal)
                        {
                            var transformed = binLogical.SyntaxTree().Modify(n =>
                            {
                                if (n is ExprStringLiteral column)
                                {
                                    int state = -100;
                                    if (DeviceStatus.Duplicate.ToString().ToLower().Contains(column.Value.ToLower()))
                                    {
                                        state = (int)DeviceStatus.Duplicate;
                                    }
                                    if (DeviceStatus.EnrollmentFailed.ToString().ToLower().Contains(column.Value.ToLower()))
                                    {
                                        state = (int)DeviceStatus.EnrollmentFailed;
                                    }
                                    if (DeviceStatus.OK.ToString().ToLower().Contains(column.Value.ToLower()))
                                    {
                                        state = (int)DeviceStatus.OK;
                                    }
                                    return SqQueryBuilder.Literal(state);
                                }

                                return n;
                            });

                            return transformed;
                        }
                    }
                }

                return node;
            });
        }

        /// <summary>
        /// Turns a predicate on a '#' property column into a correlated EXISTS over the real value
        /// tables. The key is the name of the first column found in the predicate. Predicates
        /// without '#', or calls without a synonym delegate, are returned as they are.
        /// </summary>
        private static ExprPredicate FixDeviceStatePropertyPredicate(ExprPredicate predicate, PrimaryTables tables, Func<string, List<string>> GetSynnonyms)
        {
            var searchKey = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;

            if (searchKey == null || !searchKey.Contains("#") || GetSynnonyms == null)
            {
                return predicate;
            }

            // For stored device-group properties, every column in the predicate is replaced by the
            // stored value column. The predicate must then hold for a stored value row of that
            // property id belonging to this device.
            if (StoredProperty.CheckIsDeviceGroupStoredPropertyId(searchKey))
            {
                var tStoredProperties = AllTables.GetStoredProperties();
                var viewValue = new StoredPropertyDeviceGroupDeviceValueQuery();
                var viewValueContainsSearchKey = (ExprBoolean)predicate.SyntaxTree().Modify(n =>
                {
                    if (!(n is ExprColumn column))
                    {
                        return n;
                    }

                    return viewValue.Value;
                });

                return SqQueryBuilder
                    .Exists(SqQueryBuilder.SelectOne().From(tStoredProperties)
                        .InnerJoin(viewValue, viewValue.StoredPropertyId == tStoredProperties.Id)
                        .Where((tStoredProperties.PropertyId == searchKey) &
                               (viewValue.DeviceId == tables.Devices.Id) &
                               viewValueContainsSearchKey));
            }
            else
            {
                var tDeviceStateValues = AllTables.GetDeviceStateValues();
                var tDeviceStateProperties = AllTables.GetDeviceStateProperties();

                // Inside the lambda, searchKey is each synonym returned by GetSynnonyms for the
                // original key. The result is one OR branch per synonym, so a match under any
                // synonym's property name satisfies the condition.
                ExprBoolean filterPropertiesOr = SqQueryBuilderExtensions.JoinAsOr(GetSynnonyms(searchKey).Select(searchKey =>
                {
                    //Apply search query to each field
                    ExprBoolean containsSearchKey = (ExprBoolean)predicate.SyntaxTree().Modify(n =>
                    {
                        if (!(n is ExprColumn column))
                        {
                            return n;
                        }
                        return tDeviceStateValues.Value;
                    });

                    // The nested CASE evaluates the rewritten comparison only for rows whose
                    // property name equals the synonym, and yields 0 for rows of other properties.
                    return (tDeviceStateProperties.Name == searchKey) &
                        1 == SqQueryBuilder.Case().When(tDeviceStateProperties.Name == searchKey)
                            .Then(SqQueryBuilder.Case().When(containsSearchKey).Then(1).Else(0))
                            .Else(0);

                }));

                return SqQueryBuilder
                    .Exists(SqQueryBuilder.SelectOne().From(tDeviceStateValues)
                    .InnerJoin(tDeviceStateProperties, tDeviceStateProperties.Id == tDeviceStateValues.PropertyId)
                    .Where((tDeviceStateValues.DeviceId == tables.Devices.Id) & filterPropertiesOr));
            }
        }

        /// <summary>
        /// Turns a "group_path" predicate into a test that walks the device-group hierarchy by
        /// name, checking at each level that the user may see that group. LIKE, = and &lt;&gt; are
        /// the supported forms, and = and &lt;&gt; expect a string literal on the right. Segments
        /// are split on '/', so for example LIKE 'Site/Floor%' looks for a root group Site with a
        /// child group whose name starts with Floor.
        /// </summary>
        private static ExprBoolean FixGroupPathPropertyPredicate(ExprPredicate predicate, PrimaryTables tables, UserAllRolesQuery? userRoles)
        {
            var searchKey = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;

            if (searchKey == null || !searchKey.Equals("group_path"))
            {
                return predicate;
            }

            // These flags record the predicate's shape. A LIKE pattern sets the start or end
            // anchor when its first or last character is not '%'. = sets isEquals, and <> sets
            // both isEquals and isNotEquals so that the final test can be negated.
            string value = "";
            bool isEquals = false;
            bool isStartsWith = false;
            bool isEndsWith = false;
            bool isNotEquals = false;

            if (predicate is ExprLike like)
            {
                value = like.Pattern.Value;
                if (value[0] != '%')
                {
                    isStartsWith = true;
                }

                if (value[^1] != '%')
                {
                    isEndsWith = true;
                }
            }
            if (predicate is ExprBooleanEq equals)
            {
                value = ((ExprStringLiteral)equals.Right).Value;
                isEquals = true;
            }
            if (predicate is ExprBooleanNotEq notEquals)
            {
                value = ((ExprStringLiteral)notEquals.Right).Value;
                isEquals = true;
                isNotEquals = true;
            }

            // Surrounding '%' is trimmed and the rest is split on '/', dropping empty segments.
            // For example, '%/A/B/%' gives [A, B].
            var terms = value.Trim('%').Split("/").Where(x => !string.IsNullOrEmpty(x)).ToArray();
            // With no segments left, the result is a constant comparison. A bare "/" matches every
            // device for LIKE and for <>, while "=" with "/" and any other empty value match no
            // device.
            if (terms.Length == 0)
            {
                if (value.Trim('%').Equals("/") && (!isEquals || isNotEquals))
                {
                    return SqQueryBuilder.Literal(true) == SqQueryBuilder.Literal(true);
                }
                return SqQueryBuilder.Literal(true) == SqQueryBuilder.Literal(false);
            }

            var tDeviceInDeviceGroups = AllTables.GetDeviceInDeviceGroups();
            var tDeviceGroupsClosure = AllTables.GetDeviceGroupClosure();
            var tCurrentDeviceGroup = AllTables.GetDeviceGroups();

            var query = SqQueryBuilder.SelectOne().From(tCurrentDeviceGroup);
            ExprBoolean join = null;

            for (int i = 0; i < terms.Length; i++)
            {
                var fixedValue = terms[i];
                var isFirst = i == 0;
                var isLast = i == terms.Length - 1;

                // A first segment that is not start-anchored gets a leading '%', and a last
                // segment that is not end-anchored gets a trailing '%'. In the example
                // '%Site/Floor%', the first segment is matched as LIKE '%Site' and the last as
                // LIKE 'Floor%'.
                if (isFirst && !isEquals && !isStartsWith)
                {
                    fixedValue = '%' + fixedValue;
                }

                if (isLast && !isEquals && !isEndsWith)
                {
                    fixedValue += "%";
                }

                if (isFirst)
                {
                    // The first segment matches the starting group. With = it needs the exact name
                    // and a root group (NULL ParentId); otherwise it is a LIKE on the name, and a
                    // start anchor also forces a root group.
                    join = (isEquals ? (GetGroupPermissionsPredicate(tCurrentDeviceGroup.Id, userRoles) &
                           (tCurrentDeviceGroup.GroupName == fixedValue) & SqQueryBuilder.IsNull(tCurrentDeviceGroup.ParentId)) :
                        (GetGroupPermissionsPredicate(tCurrentDeviceGroup.Id, userRoles)) & SqQueryBuilder.Like(tCurrentDeviceGroup.GroupName, fixedValue));

                    if (isStartsWith)
                    {
                        join &= SqQueryBuilder.IsNull(tCurrentDeviceGroup.ParentId);
                    }
                    continue;
                }

                // Each further segment joins a new group alias whose ParentId is the previous
                // group's Id, so the segments must name a parent-child chain.
                var junctionGroup = AllTables.GetDeviceGroups();

                query = query.InnerJoin(junctionGroup, junctionGroup.ParentId == tCurrentDeviceGroup.Id);

                // Only an unanchored-equality last segment is compared with LIKE; every middle
                // segment, and the last one under =, must match the name exactly. Each joined
                // group also needs the user's group permission.
                join &= isLast && !isEquals ?
                    (GetGroupPermissionsPredicate(junctionGroup.Id, userRoles) & SqQueryBuilder.Like(junctionGroup.GroupName, fixedValue)) :
                    (GetGroupPermissionsPredicate(junctionGroup.Id, userRoles) & (junctionGroup.GroupName == fixedValue));
                tCurrentDeviceGroup = junctionGroup;
            }

            var existsGroup = SqQueryBuilder
                .Exists(
                SqQueryBuilder
                    .SelectOne()
                    .From(tDeviceInDeviceGroups)
                    .InnerJoin(tDeviceGroupsClosure, tDeviceGroupsClosure.Id == tDeviceInDeviceGroups.DeviceGroupId)
                    .Where(SqQueryBuilder.Exists(query.Where(join &
                                       (isEquals || isEndsWith ?
                                           tDeviceInDeviceGroups.DeviceGroupId == tCurrentDeviceGroup.Id :
                                           tDeviceGroupsClosure.ParentId == tCurrentDeviceGroup.Id))) &
                           (tDeviceInDeviceGroups.DeviceId == tables.Devices.Id)));

            // For <> the whole membership test is negated, so devices outside the named path pass.
            if (!isNotEquals)
            {
                return existsGroup;
            }

            return !existsGroup;
        }

        /// <summary>
        /// Condition that one security role may see one device. The first part needs the
        /// all-device-groups permission at a level other than None, or the device's membership in a
        /// group whose closure ancestor is assigned to the role. The second part needs the role to
        /// have no device-type assignments at all, or the device's type to have a closure ancestor
        /// assigned to the role. Both parts must hold, so a role limited to certain types hides
        /// devices of other types even inside its groups.
        /// </summary>
        public static ExprBoolean GetAllowedDevicesQueryPredicateBySecRole(
        ExprColumn roleId,
        Int32TableColumn deviceId,
        NullableInt32TableColumn deviceTypeId)
        {
            var tSecRolesDeviceGroups = AllTables.GetSecurityRoleDeviceGroups();
            var tDeviceInDeviceGroups = AllTables.GetDeviceInDeviceGroups();
            var tDeviceGroupsClosure = AllTables.GetDeviceGroupClosure();
            var tRolePermissions = AllTables.GetRolePermissions();
            var tSecRolesDeviceType = AllTables.GetSecurityRoleDeviceTypes();
            var tDeviceTypeClosure = AllTables.GetDeviceTypeClosure();

            return
            (
                SqQueryBuilder.Exists(
                    SqQueryBuilder.SelectOne().From(tRolePermissions).Where(
                        (tRolePermissions.RoleId == roleId) &
                        (tRolePermissions.PermissionType == (int)PermissionTypes.AccessToAllDeviceGroups) &
                        (tRolePermissions.AccessLevel != (int)FunctionPermissions.None))
                        ) |
                 SqQueryBuilder.Exists(
                     SqQueryBuilder.SelectOne()
                         .From(tDeviceInDeviceGroups)
                         .InnerJoin(tDeviceGroupsClosure, tDeviceGroupsClosure.Id == tDeviceInDeviceGroups.DeviceGroupId)
                         .InnerJoin(tSecRolesDeviceGroups, tSecRolesDeviceGroups.DeviceGroupId == tDeviceGroupsClosure.ParentId)
                         .Where((tDeviceInDeviceGroups.DeviceId == deviceId) &
                             (tSecRolesDeviceGroups.SecurityRoleId == roleId))))
            &
            (!SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(tSecRolesDeviceType).Where(tSecRolesDeviceType.SecurityRoleId == roleId)) |
               SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(tSecRolesDeviceType)
                   .InnerJoin(tDeviceTypeClosure, tDeviceTypeClosure.ParentId == tSecRolesDeviceType.DeviceTypeId)
                   .Where((tDeviceTypeClosure.Id == deviceTypeId) & (tSecRolesDeviceType.SecurityRoleId == roleId)))
              );
        }


        /// <summary>
        /// Condition that the user's roles may see a device type. It holds if a role has the
        /// all-device-types permission at a level other than None, or if a role is assigned to the
        /// type or to any type whose closure row lists it as ancestor. Null roles give an
        /// always-true EXISTS (SELECT 1).
        /// </summary>
        public static ExprBoolean GetDeviceTypesPermissionsPredicate(
            Int32TableColumn deviceTypeId,
            UserAllRolesQuery tUserRoles)
        {
            if (tUserRoles == null)
            {
                return SqQueryBuilder.Exists(SqQueryBuilder.SelectOne());
            }

            var tRolePermissions = AllTables.GetRolePermissions();
            var tSecurityRoleDeviceTypes = AllTables.GetSecurityRoleDeviceTypes();
            var tDeviceTypeClosure = AllTables.GetDeviceTypeClosure();

            return SqQueryBuilder.Exists(
                SqQueryBuilder
                    .SelectOne()
                    .From(tUserRoles)
                    .Where(
                        // check if the user has a permission (of default type 23 (view devices) and access level != 0 (None))
                        SqQueryBuilder.Exists(
                            SqQueryBuilder.SelectOne().From(tRolePermissions).Where(
                                tRolePermissions.RoleId == tUserRoles.SecurityRoleId
                                & tRolePermissions.PermissionType == (int)PermissionTypes.AccessToAllDeviceTypes
                                & tRolePermissions.AccessLevel != (int)FunctionPermissions.None)
                        )
                        |
                        // check whether the user has permission for the device type itself or a parent type
                        SqQueryBuilder.Exists(
                        SqQueryBuilder.SelectOne()
                            .From(tDeviceTypeClosure)
                            .InnerJoin(tSecurityRoleDeviceTypes, tSecurityRoleDeviceTypes.DeviceTypeId == tDeviceTypeClosure.ParentId)
                            .Where(
                                (tSecurityRoleDeviceTypes.SecurityRoleId == tUserRoles.SecurityRoleId) &
                                (tDeviceTypeClosure.Id == deviceTypeId)
                                )
                        )
                    )
            );
        }

        /// <summary>
        /// Builds one flat search condition, or returns null when there is nothing to build.
        /// Built-in fields are chosen by the first synonym, compared case-insensitively, and only
        /// '#' keys use the full synonym list through BuildDeviceEavFilter. Null is returned for an
        /// empty key or value and for unknown keys without '#'.
        /// </summary>
        private static ExprBoolean GetWhereClauseForDeviceSearch(DeviceDataQueryBuilder.PrimaryTables tables, DeviceSearchQueryExpression queryItem)
        {
            if (queryItem.FieldNameSynonyms.Count == 0 || string.IsNullOrEmpty(queryItem.FieldNameSynonyms[0]) || string.IsNullOrEmpty(queryItem.Value))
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
                    // An adapter-name match also requires the protocol instance to be connected,
                    // which the tree search reproduces in UpdateExpression.
                    return MakeStringCompareClause(tables.ProtocolAdapters.Name, queryItem.Value, queryItem.Operation)
                        & MakeOrdinalCompareClause(tables.ProtocolInstances.IsConnected, true, DeviceFilterOperation.Equal);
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
                // The status text is mapped the same way as in UpdateExpression: a substring match
                // against Duplicate, EnrollmentFailed and OK, where the last match wins and -100
                // is kept when nothing matches. Every operation other than Equal, Contains
                // included, becomes a not-equal test.
                case "flag":
                    {
                        int state = -100;
                        if (DeviceStatus.Duplicate.ToString().ToLower().Contains(queryItem.Value.ToLower()))
                        {
                            state = (int)DeviceStatus.Duplicate;
                        }
                        if (DeviceStatus.EnrollmentFailed.ToString().ToLower().Contains(queryItem.Value.ToLower()))
                        {
                            state = (int)DeviceStatus.EnrollmentFailed;
                        }
                        if (DeviceStatus.OK.ToString().ToLower().Contains(queryItem.Value.ToLower()))
                        {
                            state = (int)DeviceStatus.OK;
                        }

                        if (queryItem.Operation != DeviceFilterOperation.Equal)
                        {
                            return (ExprValue)tables.Devices.Status != state;
                        }
                        return (ExprValue)tables.Devices.Status == state;
                    }
                case "device_connection_status":
                    // The lowercased text itself is compared with the numeric status column; no
                    // name-to-number mapping happens here.
                    return MakeOrdinalCompareClause(tables.Devices.ConnectionStatus, queryItem.Value.ToLower(), queryItem.Operation);
                case "device_compliance_status":
                    return MakeOrdinalCompareClause(tables.Devices.ComplianceStatus, queryItem.Value.ToLower(), queryItem.Operation);
                default:
                    {
                        if (key.Contains("#"))
                        {
                            return BuildDeviceEavFilter(tables, queryItem);
                        }

                        return null;
                    }
            }
        }

        /// <summary>
        /// Maps a search field name, compared case-insensitively, to its column in the device join,
        /// covering the same names as the flat search plus flag and new_firmware_available. Any
        /// other name becomes a column with no table and the raw name. That name is what the '#'
        /// and group_path rewrites read from a predicate's first column.
        /// </summary>
        public static ExprValue GetOriginalColumnName(DeviceDataQueryBuilder.PrimaryTables tables, string name)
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
                    return new ExprColumn(null, name);
            }
        }

        /// <summary>
        /// Correlated EXISTS that matches a device if, for any of the item's synonyms, its state
        /// value under that property name satisfies the typed comparison. The comparison is built
        /// once and reused in every OR branch, with a CASE restricting it to rows of the matching
        /// property name.
        /// </summary>
        private static ExprBoolean BuildDeviceEavFilter(
            DeviceDataQueryBuilder.PrimaryTables tables,
            DeviceSearchQueryExpression queryItem)
        {
            var tDeviceStateValues = AllTables.GetDeviceStateValues();
            var tDeviceStateProperties = AllTables.GetDeviceStateProperties();

            ExprBoolean filterPropertiesOr = SqQueryBuilderExtensions.JoinAsOr(queryItem.FieldNameSynonyms.Select(searchKey =>
            {
                ExprBoolean matches = MakeEavCompareClause(tDeviceStateValues.Value, queryItem.Value, queryItem.Operation, queryItem.ValueType);

                return (tDeviceStateProperties.Name == searchKey) &
                    1 == SqQueryBuilder.Case().When(tDeviceStateProperties.Name == searchKey)
                        .Then(SqQueryBuilder.Case().When(matches).Then(1).Else(0))
                        .Else(0);
            }));

            return SqQueryBuilder
                .Exists(SqQueryBuilder.SelectOne().From(tDeviceStateValues)
                    .InnerJoin(tDeviceStateProperties, tDeviceStateProperties.Id == tDeviceStateValues.PropertyId)
                    .Where((tDeviceStateValues.DeviceId == tables.Devices.Id) & filterPropertiesOr));
        }

        /// <summary>
        /// Chooses the comparison by value type: Common compares as text, Date and DateTime go
        /// through DATEDIFF, and Number or any other type compares ordinally. For a type other than
        /// Number or Common on that ordinal path, WrapEavComparedValue throws
        /// ArgumentOutOfRangeException.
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
                case DeviceFieldValueType.Number:
                default:
                    return MakeOrdinalCompareClause(key, WrapEavComparedValue(value, type), op);
            }
        }

        private static ExprBoolean MakeStringCompareClause(ExprColumn key, string value, DeviceFilterOperation op)
        {
            // LIKE metacharacters '[', '_' and '%' are each wrapped in brackets so they match
            // literally. For example, "50%_off" becomes "50[%][_]off". The regex runs with a match
            // timeout taken from MSParameterInfo.
            string EscapeLikePatterns(string clause) =>
                new Regex(@"([\[_\%])", RegexOptions.None, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs)).Replace(clause, m => "[" + m.Value + "]");

            // The six LIKE operations escape the value; Equal and NotEqual compare the raw text.
            // Any other operation, such as Less, throws.
            return op switch
            {
                DeviceFilterOperation.Contains => SqQueryBuilder.Like(key, "%" + EscapeLikePatterns(value) + "%"),
                DeviceFilterOperation.NotContains => !SqQueryBuilder.Like(key, "%" + EscapeLikePatterns(value) + "%"),
                DeviceFilterOperation.StartsWith => SqQueryBuilder.Like(key, EscapeLikePatterns(value) + "%"),
                DeviceFilterOperation.NotStartsWith => !SqQueryBuilder.Like(key, EscapeLikePatterns(value) + "%"),
                DeviceFilterOperation.EndsWith => SqQueryBuilder.Like(key, "%" + EscapeLikePatterns(value)),
                DeviceFilterOperation.NotEndsWith => !SqQueryBuilder.Like(key, "%" + EscapeLikePatterns(value)),
                DeviceFilterOperation.Equal => key == value,
                DeviceFilterOperation.NotEqual => key != value,
                _ => throw new Exception("Unsupported operation")
            };
        }

        private static ExprBoolean MakeDateTimeCompareClause(
            ExprColumn column,
            string value,
            DeviceFilterOperation operation,
            DeviceFieldValueType valueType)
        {
            // Date compares at day granularity and DateTime at minute granularity; any other value
            // type throws.
            return valueType switch
            {
                DeviceFieldValueType.Date => MakeDateTimeDiffCompareClause(column, value, "day", operation),
                DeviceFieldValueType.DateTime => MakeDateTimeDiffCompareClause(column, value, "minute", operation),
                _ => throw new Exception($"Incorrect date value type: {valueType}")
            };
        }

        /// <summary>
        /// Compares DATEDIFF(precision, parsed value, column) against 0, so the result is positive
        /// when the column is later than the parsed value. For example, with day precision a column
        /// on the same day gives 0 and matches Equal, while one a day later gives 1 and matches
        /// Greater. Parsing uses DateTime.TryParse with the current culture and throws
        /// ArgumentException on failure.
        /// </summary>
        private static ExprBoolean MakeDateTimeDiffCompareClause(ExprValue column, string value, string precision, DeviceFilterOperation operation)
        {
            if (!DateTime.TryParse(value, out DateTime parsedDate))
            {
                throw new ArgumentException($"Could not parse string '{value}' as datetime", nameof(value));
            }

            return MakeOrdinalCompareClause(
                SqQueryBuilder.ScalarFunctionSys("DATEDIFF",
                    SqQueryBuilder.UnsafeValue(precision), parsedDate, column),
                0,
                operation);
        }

        /// <summary>
        /// Supports only the six comparison operators; LIKE-style operations throw
        /// ArgumentException here.
        /// </summary>
        private static ExprBoolean MakeOrdinalCompareClause(ExprValue column, ExprValue value, DeviceFilterOperation op)
        {
            return op switch
            {
                DeviceFilterOperation.Equal => column == value,
                DeviceFilterOperation.NotEqual => column != value,
                DeviceFilterOperation.Less => column < value,
                DeviceFilterOperation.LessOrEqual => column <= value,
                DeviceFilterOperation.Greater => column > value,
                DeviceFilterOperation.GreaterOrEqual => column >= value,
                _ => throw new ArgumentException($"Comparison operation is not supported for ordinal types: {op}", nameof(op))
            };
        }

        /// <summary>
        /// Number text is parsed with double.TryParse and the current culture; text that does not
        /// parse throws. A value with a fractional part such as 2.5 becomes a plain double literal,
        /// while a whole value such as 5 is wrapped in a cast to the double SQL type. Common text
        /// passes through unchanged.
        /// </summary>
        private static ExprValue WrapEavComparedValue(string value, DeviceFieldValueType type)
        {
            switch (type)
            {
                case DeviceFieldValueType.Number:
                    if (double.TryParse(value, out double parsedDouble))
                    {
                        if (parsedDouble % 1 != 0)
                        {
                            return parsedDouble;
                        }
                        else
                        {
                            return SqQueryBuilder.Cast(parsedDouble, SqQueryBuilder.SqlType.Double);
                        }
                    }
                    else
                    {
                        throw new Exception("Could not parse '" + value + "' as number");
                    }
                case DeviceFieldValueType.Common:
                    return value;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, "Unknown value type");
            }
        }

        /// <summary>
        /// Appends ORDER BY items for each non-empty sort field, in the order the fields are given.
        /// '#' fields without a fixed column get joins added to the query. If no field produced a
        /// sort key, the device Id is used in the requested direction, so the paging order is
        /// always defined.
        /// </summary>
        private static ExprSelect AddOrderBy(
            PrimaryTables tables,
            ExprQuerySpecification query,
            IReadOnlyList<string> searchFields,
            bool asc,
            IDevicePropertyTypeResolver propertyTypeResolver)
        {
            var orderByColumns = new List<ExprOrderByItem>();

            foreach (var currSearchField in searchFields)
            {
                if(string.IsNullOrEmpty(currSearchField))
                {
                    continue;
                }

                var keyColumn = FixSortField(tables, currSearchField);

                //To support custom columns 
                if (keyColumn is null && currSearchField.Contains("#"))
                {
                    // A stored device-group property is sorted through inner joins. Only devices
                    // that have a stored value for that property id stay in the result.
                    if (StoredProperty.CheckIsDeviceGroupStoredPropertyId(currSearchField))
                    {
                        var viewValue = new StoredPropertyDeviceGroupDeviceValueQuery();
                        var tStoredProperties = AllTables.GetStoredProperties();

                        keyColumn = viewValue.Value;

                        query = query
                            .WithInnerJoin(viewValue, viewValue.DeviceId == tables.Devices.Id)
                            .WithInnerJoin(tStoredProperties, (tStoredProperties.Id == viewValue.StoredPropertyId) &
                                            (tStoredProperties.PropertyId == currSearchField));
                    }
                    else
                    {
                        // A state property is sorted through left joins on the property name and
                        // the device's value, so devices without a value keep a NULL key and stay
                        // in the result.
                        var tDeviceStateValues = AllTables.GetDeviceStateValues();

                        keyColumn = tDeviceStateValues.Value;

                        var tDeviceStateProperties = AllTables.GetDeviceStateProperties();

                        query = query.WithLeftJoin(tDeviceStateProperties, tDeviceStateProperties.Name == currSearchField)
                            .WithLeftJoin(tDeviceStateValues, tDeviceStateValues.DeviceId == tables.Devices.Id &
                                                            tDeviceStateValues.PropertyId == tDeviceStateProperties.Id);
                    }
                }

                AddSortingBasedOnType(orderByColumns, keyColumn, currSearchField, asc, propertyTypeResolver);
            }

            if (orderByColumns.Count < 1)
            {
                orderByColumns.Add(asc ? SqQueryBuilder.Asc(tables.Devices.Id) : SqQueryBuilder.Desc(tables.Devices.Id));
            }

            return query.AddOrderBy(orderByColumns);
        }

        /// <summary>
        /// Resolves a sort field to the expression to sort by, or returns null for unknown fields.
        /// Filter-style names are first mapped to their "synthetic#" form, for example
        /// "lastSeenTime" becomes "synthetic#last_seen_time", which is LastSeenTime. "discoverDate"
        /// and "approvalDate" have no mapping and are matched directly.
        /// </summary>
        private static ExprValue FixSortField(PrimaryTables tables, string sortField)
        {
            if (string.IsNullOrEmpty(sortField))
            {
                return null;
            }

            // A device can be in several groups, so group-name sorting uses a scalar subquery. It
            // numbers the device's groups by name and takes number 1, the alphabetically first
            // group name. A device with no group gets NULL.
            if (sortField == "synthetic#group_name")
            {
                var tDeviceGroupMaster = AllTables.GetDeviceInDeviceGroups();
                var tDeviceGroupNames = AllTables.GetDeviceGroups();
                var cId = SqQueryBuilder.Column("Num");
                var tableGroupNames = SqQueryBuilder.TableAlias();

                var querySubSelect = SqQueryBuilder
                    .Select(SqQueryBuilder.RowNumber().OverOrderBy(tDeviceGroupNames.GroupName).As(cId), tDeviceGroupNames.GroupName
                    ).From(tDeviceGroupNames).InnerJoin(tDeviceGroupMaster, tDeviceGroupMaster.DeviceGroupId == tDeviceGroupNames.Id)
                    .Where(tDeviceGroupMaster.DeviceId == tables.Devices.Id).As(tableGroupNames);

                return SqQueryBuilder.ValueQuery(SqQueryBuilder.Select(tDeviceGroupNames.GroupName.WithSource(tableGroupNames)).
                    From(querySubSelect).
                    Where((cId.WithSource(tableGroupNames) == 1)));
            }

            sortField = MapFilterFieldToDeviceProperty(sortField) ?? sortField;
            return sortField switch
            {
                "discoverDate" => tables.Devices.DiscoverDate,
                "approvalDate" => tables.Devices.ApprovalDate,
                "synthetic#device_name" => tables.Devices.Name,
                "synthetic#device_type_name" => tables.DeviceTypes.Name,
                "synthetic#protocol_instance_name" => tables.ProtocolInstances.Name,
                "synthetic#protocol_adapter_name" => tables.ProtocolAdapters.Name,
                "synthetic#device_status" => tables.Devices.Status,
                "synthetic#protocol_name" => tables.ProtocolDefinitions.Name,
                "synthetic#active_ip_address" => tables.Devices.ActiveIpAddress,
                "synthetic#last_seen_time" => tables.Devices.LastSeenTime,
                "synthetic#last_update" => tables.Devices.LastUpdate,
                "synthetic#connection_status" => tables.Devices.ConnectionStatus,
                "synthetic#last_connection_check_time" => tables.Devices.LastConnectionCheckTime,
                "synthetic#last_connection_update_time" => tables.Devices.LastConnectionUpdateTime,
                "synthetic#compliance_status" => tables.Devices.ComplianceStatus,
                "synthetic#new_firmware_available" => tables.Devices.NewFirmwareAvailable,
                _ => null
            };
        }

        /// <summary>
        /// Case-sensitive mapping from filter field names to "synthetic#" sort keys, with null for
        /// names it does not know. For example, "description" has no entry, stays unmapped and is
        /// then ignored for sorting.
        /// </summary>
        public static string? MapFilterFieldToDeviceProperty(string filterField)
        {
            return filterField switch
            {
                "name" => "synthetic#device_name",
                "type" or "deviceTypeName" => "synthetic#device_type_name",
                "protocolInstanceName" => "synthetic#protocol_instance_name",
                "protocolAdapterName" => "synthetic#protocol_adapter_name",
                "flag" or "status" => "synthetic#device_status",
                "active_protocol" or "protocol" or "protocolName" => "synthetic#protocol_name",
                "activeIpAddress" => "synthetic#active_ip_address",
                "last_seen_time" or "lastSeenTime" => "synthetic#last_seen_time",
                "last_update" or "lastUpdate" => "synthetic#last_update",
                "device_connection_status" or "connectionStatus" => "synthetic#connection_status",
                "last_connection_check_time" or "lastConnectionCheckTime" => "synthetic#last_connection_check_time",
                "lastConnectionUpdateTime" or "last_connection_update_time" => "synthetic#last_connection_update_time",
                "device_compliance_status" or "complianceStatus" => "synthetic#compliance_status",
                "newFirmwareAvailable" or "new_firmware_available" => "synthetic#new_firmware_available",
                _ => null
            };
        }

        /// <summary>
        /// SUM with an empty OVER () clause, so the window is the whole result set. Each row gets
        /// the sum of every row's value.
        /// </summary>
        private static IExprSelecting SumOver(ExprValue argument)
        {
            return SqQueryBuilder.AnalyticFunction("SUM", new ExprValue[] { argument }, new ExprOver(null, null, null));
        }

        /// <summary>
        /// The interval name is lowercased and emitted as a raw DATEDIFF unit, for example Day
        /// becomes "day". DATEDIFF counts the unit boundaries crossed from start to end.
        /// </summary>
        private static IExprSelecting DateDiff(DateAddDatePart interval, ExprValue start, ExprValue end)
        {
            return SqQueryBuilder.ScalarFunctionSys("DATEDIFF", SqQueryBuilder.UnsafeValue(interval.ToString().ToLower()), start, end);
        }

        /// <summary>
        /// Adds two ORDER BY items per resolved column: a CASE that is 1 for NULL, then the value.
        /// Ascending puts non-null values first and NULLs last, descending the reverse. A null
        /// column adds nothing.
        /// </summary>
        private static void AddSortingBasedOnType(
            List<ExprOrderByItem> sortItems,
            ExprValue sortColumn,
            string searchField,
            bool asc,
            IDevicePropertyTypeResolver propertyTypeResolver)
        {
            if (sortColumn is null)
            {
                return;
            }

            var nullsOrder = SqQueryBuilder.Case().When(SqQueryBuilder.IsNull(sortColumn)).Then(1).Else(0);
            sortItems.Add(asc ? SqQueryBuilder.Asc(nullsOrder) : SqQueryBuilder.Desc(nullsOrder));

            string? convertType = null;
            // The property type is looked up by the raw sort field name; a null resolver or an
            // unknown type falls back to sorting by the raw value.
            var propertyType = propertyTypeResolver?.GetProfilePropertyTypeById(searchField);
            switch (propertyType)
            {
                case PropertyType.@byte:
                case PropertyType.@short:
                case PropertyType.unsignedshort:
                case PropertyType.integer:
                case PropertyType.unsignedinteger:
                case PropertyType.@long:
                case PropertyType.unsignedlong:
                    // Integer types are compared through TRY_CONVERT to decimal(20,0), which holds
                    // every unsigned 64-bit value. Stored text then sorts numerically, for example
                    // "9" before "10"; text that does not convert becomes NULL in this key.
                    convertType = "decimal(20,0)";
                    break;
                case PropertyType.@float:
                case PropertyType.@double:
                    convertType = "float";
                    break;
            }

            if (convertType != null)
            {
                var convertedColumn = SqQueryBuilder.ScalarFunctionSys("Try_convert", SqQueryBuilder.UnsafeValue(convertType), sortColumn);
                sortItems.Add(asc ? SqQueryBuilder.Asc(convertedColumn) : SqQueryBuilder.Desc(convertedColumn));
                return;
            }

            sortItems.Add(asc ? SqQueryBuilder.Asc(sortColumn) : SqQueryBuilder.Desc(sortColumn));
        }

        /// <summary>
        /// Columns from the left-joined type, instance, adapter and protocol tables, together with
        /// the code that reads them back. Most get short aliases so their names do not collide with
        /// device columns of the same name. GetColumns and Read must use the same aliases, since
        /// Read looks columns up by name.
        /// </summary>
        private class ExtraFields
        {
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

                    tables.ProtocolDefinitions.Name.As("pdName")
                };
            }

            public static ExtraFields Read(ISqDataRecordReader r, PrimaryTables tables)
            {
                // Columns from a missing joined row arrive as NULL. Deactivated defaults to false,
                // and the other fields stay null.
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

                    ProtocolDefinitionsName = r.GetNullableString("pdName")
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
    }
}
