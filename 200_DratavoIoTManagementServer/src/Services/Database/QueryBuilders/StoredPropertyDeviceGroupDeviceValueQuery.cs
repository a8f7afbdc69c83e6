using Dratavo.IoT.ManagementServer.DataStructures.SqTables;
using SqExpress;
using SqExpress.SqlExport;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using static Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders.StoredPropertyDeviceGroupDeviceValueQuery;
using static SqExpress.SqQueryBuilder;

namespace Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders
{
    /// <summary>
    /// Materialization of query described in <see cref="DeviceValuesWithAmbiguityResolution"/>
    /// Handling ambiguity helps to sort custom properties be their numbers
    /// </summary>
    public class StoredPropertyDeviceGroupDeviceValueQuery : DerivedTableBase
    {
        public StoredPropertyDeviceGroupDeviceValueQuery(Alias alias = default) : base(alias)
        {
            StoredPropertyId = CreateInt32Column(nameof(StoredPropertyId));
            DeviceId = CreateInt32Column(nameof(DeviceId));
            Value = CreateNullableStringColumn(nameof(Value));
        }

        public Int32CustomColumn StoredPropertyId { get; }

        public Int32CustomColumn DeviceId { get; }

        public NullableStringCustomColumn Value { get; }

        protected override IExprSubQuery CreateQuery()
        {
            var q = new DeviceValuesWithAmbiguityResolution();

            // A device in several groups can leave more than one row per property and device.
            // Those rows all carry the same ambiguity resolution value, so Max collapses them to
            // one row without changing the result.
            return Select(q.StoredPropertyId,
                    q.DeviceId,
                    SqExpress.SqQueryBuilderExtensions.As(Max(q.Value), Value))
                .From(q)
                .GroupBy(q.StoredPropertyId, q.DeviceId)
                .Done();
        }

        /// <summary>
        /// Handles ambiguity in group values derived from <see cref="SqTables.TblStoredPropertyDeviceGroupValues.StoredPropertyDeviceGroupAttributeId"/>
        /// as <see cref="SqTables.TblDeviceGroupClosure.ParentId"/> is also included.
        /// Also values that represent only ancestor-descendant matching or do not belong to a device group are filtered out.
        /// </summary>
        private class DeviceValuesWithAmbiguityResolution : DerivedTableBase
        {
            public DeviceValuesWithAmbiguityResolution(Alias alias = default) : base(alias)
            {
                StoredPropertyId = CreateInt32Column(nameof(StoredPropertyId));
                DeviceId = CreateInt32Column(nameof(DeviceId));
                Value = CreateNullableStringColumn(nameof(Value));
            }

            public Int32CustomColumn StoredPropertyId { get; }

            public Int32CustomColumn DeviceId { get; }

            public NullableStringCustomColumn Value { get; }

            protected override IExprSubQuery CreateQuery()
            {
                var v = new GroupValuesRanked("V");
                var dg = new DevicesInGroups("DG");

                var attributes = AllTables.GetStoredPropertyDeviceGroupAttributes();

                // The window count runs after the WHERE filter, so it counts only nearest-level
                // rows per property and device. A count of 1 means one winning group value. More
                // than 1 means competing groups at the nearest level, so the configured ambiguity
                // value is used instead. The fragment is exported as raw T-SQL, which ties this
                // query to the SQL Server dialect.
                var notApplied = UnsafeValue(Over(Count(1), [v.StoredPropertyId, dg.DeviceId], null).ToSql(TSqlExporter.Default));

                // Devices join through their groups, so a property with no row for any of a
                // device's groups produces no row for that device here.
                return Select(v.StoredPropertyId, dg.DeviceId,
                        SqExpress.SqQueryBuilderExtensions.As(
                            Case().When(notApplied == 1).Then(v.Value).Else(attributes.AmbiguityResolutionValue),
                            Value)
                    )
                    .From(v)
                    .InnerJoin(dg, dg.DeviceGroupId == v.DeviceGroupId)
                    .InnerJoin(attributes, attributes.StoredPropertyId == v.StoredPropertyId)
                    .Where(v.R == 1)
                    .Done();
            }

            /// <summary>
            /// Handles matching by depth.
            /// Suppose device is in a group G3 that is descendant of G1 that is descendant of G0.
            /// User sets a custom property value on G1 that is descendant of G0.
            /// <see cref="TblDeviceGroupClosure"/> has three rows:
            /// (G3,G1,1), (G1,G0,1) and (G3,G0,2) - first one is a literal device-group assignment.
            /// Value from G0 will be chosen only if there is no value on G1.
            /// </summary>
            private class GroupValuesRanked : DerivedTableBase
            {
                public Int32CustomColumn StoredPropertyId { get; }

                public Int32CustomColumn DeviceGroupId { get; }

                public NullableStringCustomColumn Value { get; }

                /// <summary>
                /// Row number from 1 based on device group depth.
                ///  </summary>
                public Int32CustomColumn R { get; }

                public GroupValuesRanked(Alias alias = default) : base(alias)
                {
                    StoredPropertyId = CreateInt32Column(nameof(StoredPropertyId));
                    DeviceGroupId = CreateInt32Column(nameof(DeviceGroupId));
                    Value = CreateNullableStringColumn(nameof(Value));
                    R = CreateInt32Column(nameof(R));
                }

                protected override IExprSubQuery CreateQuery()
                {
                    var v = new GroupValuesWithDefaults();
                    var cl = AllTables.GetDeviceGroupClosure();
                    var df = TableAlias();
                    // The synthetic (0,0,0) row lets property defaults, which are tagged with
                    // group 0, match group 0. DevicesInGroups assigns group 0 to devices that
                    // belong to no group. Without this row, ungrouped devices would get no
                    // default.
                    var dfs =
                        Select(cl.Id, cl.ParentId, cl.Depth)
                            .From(cl)
                            .UnionAll(
                                Select(Literal(0).As(cl.Id), Literal(0).As(cl.ParentId), Literal(0).As(cl.Depth))
                            ).As(df);

                    // Each value set on an ancestor group is spread to every descendant group
                    // through the closure rows.
                    return Select(
                            v.StoredPropertyId,
                            cl.Id.WithSource(df).As(DeviceGroupId),
                            v.Value,
                            RowNumber().OverPartitionBy(v.StoredPropertyId, cl.Id.WithSource(df))
                                .OverOrderBy(cl.Depth.WithSource(df)).As(R)
                        ).From(v)
                        .InnerJoin(dfs, cl.ParentId.WithSource(df) == v.DeviceGroupId)
                        .Done();
                }

                /// <summary>
                /// Extracts values of <see cref="SqTables.TblStoredPropertyDeviceGroupValues"/> for properties
                /// that exist only in <see cref="SqTables.TblStoredPropertyDeviceGroupAttributes"/> without exact matching
                /// in <see cref="SqTables.TblStoredPropertyDeviceGroupValues"/>.
                /// </summary>
                private class GroupValuesWithDefaults : DerivedTableBase
                {
                    public GroupValuesWithDefaults(Alias alias = default) : base(alias)
                    {
                        StoredPropertyId = CreateInt32Column(nameof(StoredPropertyId));
                        DeviceGroupId = CreateInt32Column(nameof(DeviceGroupId));
                        Value = CreateNullableStringColumn(nameof(Value));
                    }

                    public Int32CustomColumn StoredPropertyId { get; }

                    public Int32CustomColumn DeviceGroupId { get; }

                    public NullableStringCustomColumn Value { get; }

                    protected override IExprSubQuery CreateQuery()
                    {
                        var pv = AllTables.GetStoredPropertyDeviceGroupValues();
                        var pa = AllTables.GetStoredPropertyDeviceGroupAttributes();

                        // Explicit group values come first, keyed by property through the
                        // attribute row.
                        return Select(pa.StoredPropertyId,
                                pv.DeviceGroupId,
                                pv.Value
                            )
                            .From(pv)
                            .InnerJoin(pa, pa.Id == pv.StoredPropertyDeviceGroupAttributeId)
                            .UnionAll(
                                Select(pa.StoredPropertyId,
                                    SqExpress.SqQueryBuilderExtensions.As(Literal(0), DeviceGroupId),
                                    SqExpress.SqQueryBuilderExtensions.As(pa.DefaultValue, Value)
                                ).From(pa)
                            )
                            .Done();
                    }
                }
            }

            /// <summary>
            /// Group to device relation that contains device assignment as a literal with 'depth' 0
            /// and closure group&lt;-&gt;device groups with depth &gt;= 0
            /// </summary>
            private class DevicesInGroups : DerivedTableBase
            {
                public DevicesInGroups(Alias alias = default) : base(alias)
                {
                    DeviceId = CreateInt32Column(nameof(DeviceId));
                    DeviceGroupId = CreateInt32Column(nameof(DeviceGroupId));
                }

                public Int32CustomColumn DeviceId { get; }

                public Int32CustomColumn DeviceGroupId { get; }

                protected override IExprSubQuery CreateQuery()
                {
                    var dg = AllTables.GetDeviceInDeviceGroups();
                    var dv = AllTables.GetDevices();
                    var dg2 = AllTables.GetDeviceInDeviceGroups(); // used in literal condition

                    // Grouped devices keep their real memberships.
                    return Select(dg.DeviceId, dg.DeviceGroupId)
                        .From(dg)
                        .UnionAll(
                            Select(dv.Id.As(DeviceId), Literal(0).As(DeviceGroupId))
                                .From(dv)
                                .Where(
                                    !Exists(
                                        SelectOne()
                                            .From(dg2)
                                            .Where(dg2.DeviceId == dv.Id))))
                        .Done();
                }
            }
        }
    }
}
