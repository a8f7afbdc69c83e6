/*
 * Builds a derived table giving, for each stored property and device, the value the device
 * inherits through its device groups. Values set on groups, plus each attribute's default placed
 * on the synthetic group 0, are spread down the group closure and ranked so the nearest ancestor
 * wins. Devices are then matched to their groups, with ungrouped devices put in group 0. Where a
 * device gets values from more than one group, the attribute's ambiguity resolution value replaces
 * them, and the outer grouping folds the rows to one per property and device.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using SqExpress;
using SqExpress.QueryBuilders;
using SqExpress.SqlExport;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;

namespace Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders
{
    public class StoredPropertyDeviceGroupDeviceValueQuery : DerivedTableBase
    {
        public Int32CustomColumn StoredPropertyId { get; }

        public Int32CustomColumn DeviceId { get; }

        public NullableStringCustomColumn Value { get; }

        /// <summary>
        /// The column names match the aliases that the select in CreateQuery produces, which is how
        /// queries joining this derived table address its output.
        /// </summary>
        public StoredPropertyDeviceGroupDeviceValueQuery(Alias alias = default)
            : base(alias)
        {
            this.StoredPropertyId = base.CreateInt32Column("StoredPropertyId");
            this.DeviceId = base.CreateInt32Column("DeviceId");
            this.Value = base.CreateNullableStringColumn("Value");
        }

        /// <summary>
        /// Groups by property and device so that a device in several groups yields one row; in that
        /// case every row already holds the attribute's ambiguity resolution value, and MAX, which
        /// ignores NULLs, returns it.
        /// </summary>
        protected override IExprSubQuery CreateQuery()
        {
            var deviceValuesWithAmbiguityResolution = new DeviceValuesWithAmbiguityResolution();

            return SqQueryBuilder
            .Select(deviceValuesWithAmbiguityResolution.StoredPropertyId, deviceValuesWithAmbiguityResolution.DeviceId, SqQueryBuilder.Max(deviceValuesWithAmbiguityResolution.Value).As(this.Value))
            .From(deviceValuesWithAmbiguityResolution)
            .GroupBy(deviceValuesWithAmbiguityResolution.StoredPropertyId, deviceValuesWithAmbiguityResolution.DeviceId)
            .Done();
        }

        /// <summary>
        /// Yields one row per property, device and group the device belongs to, holding that
        /// group's nearest value, or the resolution value when the device is in more than one
        /// group.
        /// </summary>
        private class DeviceValuesWithAmbiguityResolution : DerivedTableBase
        {
            public Int32CustomColumn StoredPropertyId { get; }

            public Int32CustomColumn DeviceId { get; }

            public NullableStringCustomColumn Value { get; }

            public DeviceValuesWithAmbiguityResolution(Alias alias = default)
                : base(alias)
            {
                this.StoredPropertyId = base.CreateInt32Column("StoredPropertyId");
                this.DeviceId = base.CreateInt32Column("DeviceId");
                this.Value = base.CreateNullableStringColumn("Value");
            }

            protected override IExprSubQuery CreateQuery()
            {
                var groupValuesRanked = new GroupValuesRanked("V");
                var devicesInGroups = new DevicesInGroups("DG");
                var spdga = AllTables.GetStoredPropertyDeviceGroupAttributes();
                // Counts the rows sharing a property and device, which is how many groups feed a
                // value to the device. The window expression is exported to T-SQL text and
                // embedded as a raw value, so the comparison below works on that SQL fragment.
                var appliesToMultipleGroups = SqQueryBuilder
                    .UnsafeValue(
                        SqQueryBuilder.Over(SqQueryBuilder.Count(1), [groupValuesRanked.StoredPropertyId, devicesInGroups.DeviceId], null).ToSql(
                        TSqlExporter.Default));

                // For example, device 7 in groups 3 and 5 with nearest values A and B gets a count
                // of 2 on both rows, so both become the resolution value; device 8, only in group
                // 3, gets 1 and keeps A.
                return SqQueryBuilder.Select(groupValuesRanked.StoredPropertyId, devicesInGroups.DeviceId,
                    SqQueryBuilder.Case()
                    .When(appliesToMultipleGroups == 1).Then(groupValuesRanked.Value)
                    .Else(spdga.AmbiguityResolutionValue)
                    .As(this.Value))
                    .From(groupValuesRanked)
                    .InnerJoin(devicesInGroups, devicesInGroups.DeviceGroupId == groupValuesRanked.DeviceGroupId)
                    .InnerJoin(spdga, spdga.StoredPropertyId == groupValuesRanked.StoredPropertyId)
                    .Where(groupValuesRanked.R == 1 /* Pick lowest depth if there is ambiguity */)
                    .Done();
            }

            private class GroupValuesRanked : DerivedTableBase
            {
                public Int32CustomColumn StoredPropertyId { get; }

                public Int32CustomColumn DeviceGroupId { get; }

                public NullableStringCustomColumn Value { get; }

                /// <summary>
                /// Row number within a property and group, ordered by closure depth, so 1 marks the
                /// value set on the closest ancestor.
                /// </summary>
                public Int32CustomColumn R { get; }

                public GroupValuesRanked(Alias alias = default)
                    : base(alias)
                {
                    this.StoredPropertyId = base.CreateInt32Column("StoredPropertyId");
                    this.DeviceGroupId = base.CreateInt32Column("DeviceGroupId");
                    this.Value = base.CreateNullableStringColumn("Value");
                    this.R = base.CreateInt32Column("R");
                }

                protected override IExprSubQuery CreateQuery()
                {
                    var groupValuesWithDefaults = new GroupValuesWithDefaults();
                    var dgc = AllTables.GetDeviceGroupClosure();
                    var closuresPerDeviceGroupAlias = SqQueryBuilder.TableAlias();
                    // The closure rows are extended with a synthetic 0,0,0 row so the defaults,
                    // stored under group 0, match group 0 at depth 0 and reach ungrouped devices.
                    var closuresPerDeviceGroup = SqQueryBuilder
                        .Select(dgc.Id, dgc.ParentId, dgc.Depth)
                        .From(dgc)
                            .UnionAll(SqQueryBuilder.Select(SqQueryBuilder.Literal(0).As(dgc.Id), SqQueryBuilder.Literal(0).As(dgc.ParentId), SqQueryBuilder.Literal(0).As(dgc.Depth)))
                    .As(closuresPerDeviceGroupAlias);

                    // Joins each value to every closure row whose ParentId is the group the value
                    // was set on, relabelling it with the descendant Id; a property set on both a
                    // parent and a child thus gives the child two rows, ranked by depth.
                    return SqQueryBuilder.Select(
                        groupValuesWithDefaults.StoredPropertyId,
                        dgc.Id.WithSource(closuresPerDeviceGroupAlias).As(this.DeviceGroupId),
                        groupValuesWithDefaults.Value,
                        SqQueryBuilder.RowNumber()
                            .OverPartitionBy(groupValuesWithDefaults.StoredPropertyId, dgc.Id.WithSource(closuresPerDeviceGroupAlias))
                            .OverOrderBy(dgc.Depth.WithSource(closuresPerDeviceGroupAlias))
                            .As(this.R)
                        ).From(groupValuesWithDefaults)
                        .InnerJoin(closuresPerDeviceGroup, dgc.ParentId.WithSource(closuresPerDeviceGroupAlias) == groupValuesWithDefaults.DeviceGroupId)
                        .Done();
                }

                private class GroupValuesWithDefaults : DerivedTableBase
                {
                    public Int32CustomColumn StoredPropertyId { get; }

                    public Int32CustomColumn DeviceGroupId { get; }

                    public NullableStringCustomColumn Value { get; }

                    public GroupValuesWithDefaults(Alias alias = default)
                        : base(alias)
                    {
                        this.StoredPropertyId = base.CreateInt32Column("StoredPropertyId");
                        this.DeviceGroupId = base.CreateInt32Column("DeviceGroupId");
                        this.Value = base.CreateNullableStringColumn("Value");
                    }

                    protected override IExprSubQuery CreateQuery()
                    {
                        var spdgv = AllTables.GetStoredPropertyDeviceGroupValues();
                        var spdga = AllTables.GetStoredPropertyDeviceGroupAttributes();
                        // Unions the explicit group values, mapped to their property through the
                        // attribute row, with one row per attribute carrying its DefaultValue
                        // under group 0.
                        return
                            SqQueryBuilder.Select(spdga.StoredPropertyId, spdgv.DeviceGroupId, spdgv.Value)
                              .From(spdgv)
                                .InnerJoin(spdga, spdga.Id == spdgv.StoredPropertyDeviceGroupAttributeId)
                            .UnionAll(SqQueryBuilder
                              .Select(spdga.StoredPropertyId, SqQueryBuilder.Literal(0).As(this.DeviceGroupId), spdga.DefaultValue.As(this.Value))
                              .From(spdga))
                            .Done();
                    }
                }
            }

            private class DevicesInGroups : DerivedTableBase
            {
                public Int32CustomColumn DeviceId { get; }

                public Int32CustomColumn DeviceGroupId { get; }

                public DevicesInGroups(Alias alias = default)
                    : base(alias)
                {
                    this.DeviceId = base.CreateInt32Column("DeviceId");
                    this.DeviceGroupId = base.CreateInt32Column("DeviceGroupId");
                }

                protected override IExprSubQuery CreateQuery()
                {
                    var didg = AllTables.GetDeviceInDeviceGroups();
                    var d = AllTables.GetDevices();
                    var didg2 = AllTables.GetDeviceInDeviceGroups();
                    // Lists every membership, then adds each device with no membership under group
                    // 0, so every device gets at least one row and can receive the default values.
                    return SqQueryBuilder
                        .Select(didg.DeviceId, didg.DeviceGroupId)
                            .From(didg)
                        .UnionAll(SqQueryBuilder
                            .Select(d.Id.As(this.DeviceId), SqQueryBuilder.Literal(0).As(this.DeviceGroupId))
                            .From(d)
                            .Where(!SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(didg2).Where(didg2.DeviceId == d.Id))))
                        .Done();
                }
            }
        }
    }
}
