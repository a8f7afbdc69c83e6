/*
 * Describes the table dbo.ClusterComponentsHealthState for SqExpress queries, with each property a
 * typed column handle built once in the constructor. A row records the health of one cluster
 * component: its status, error text, memory use and timestamp. Rows form a tree, because a row can
 * point to another row of the same table as its parent.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblClusterComponentsHealthState : TableBase
    {
        /// <summary>
        /// Alias.Auto lets SqExpress choose the alias. Pass an explicit alias instead when the
        /// table is joined to itself through the parent link.
        /// </summary>
        public TblClusterComponentsHealthState() : this(Alias.Auto)
        {
        }

        public TblClusterComponentsHealthState(Alias alias) : base("dbo", "ClusterComponentsHealthState", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // This is a self-referencing foreign key to Id, and null marks a row without a parent.
            ParentComponentStateId = CreateNullableInt32Column("ParentComponentStateId", ColumnMeta.ForeignKey<TblClusterComponentsHealthState>(t => t.Id));
            ComponentType = CreateInt32Column("ComponentType");
            ComponentId = CreateNullableStringColumn("ComponentId");
            Name = CreateNullableStringColumn("Name");
            Status = CreateBooleanColumn("Status");
            Address = CreateNullableStringColumn("Address");
            ErrorMessage = CreateNullableStringColumn("ErrorMessage");
            Timestamp = CreateDateTimeOffsetColumn("Timestamp");
            MemoryUsageInMb = CreateDoubleColumn("MemoryUsageInMb");
            Disabled = CreateBooleanColumn("Disabled", ColumnMeta.DefaultValue(SqQueryBuilder.UnsafeValue("(CONVERT([bit],(0)))")));
            AddIndex(ParentComponentStateId);
        }

        public Int32TableColumn Id { get; }

        public NullableInt32TableColumn ParentComponentStateId { get; }

        public Int32TableColumn ComponentType { get; }

        public NullableStringTableColumn ComponentId { get; }

        public NullableStringTableColumn Name { get; }

        public BooleanTableColumn Status { get; }

        public NullableStringTableColumn Address { get; }

        public NullableStringTableColumn ErrorMessage { get; }

        public DateTimeOffsetTableColumn Timestamp { get; }

        public DoubleTableColumn MemoryUsageInMb { get; }

        public BooleanTableColumn Disabled { get; }
    }
}
