/*
 * Describes the dbo.ActivityTargets table for SqExpress: the constructor registers columns and two
 * indexes on the TableBase, and read-only properties hand the column objects to query code. The
 * aliased constructor lets the same table appear twice in one query under different aliases.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    using System;
    using SqExpress;

    public class TblActivityTargets : TableBase
    {
        public TblActivityTargets() : this(Alias.Auto)
        {
        }

        public TblActivityTargets(Alias alias) : base("dbo", "ActivityTargets", alias)
        {
            // Three PrimaryKey columns make one composite key of ActivityId, Id and CreatedAt; Id
            // is a plain Int32, not an identity, so callers supply it and a row is unique only by
            // all three values together.
            this.ActivityId = this.CreateGuidColumn("ActivityId", ColumnMeta.PrimaryKey());
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey());
            this.CreatedAt = this.CreateDateTimeOffsetColumn("CreatedAt", ColumnMeta.PrimaryKey());
            this.Type = this.CreateInt16Column("Type");
            this.Name = this.CreateStringColumn("Name", 450,true, false, null);
            // ExternalIdText holds up to 450 Unicode characters, which is up to 900 bytes in the
            // second index key below; ExternalId holds a numeric external id, and either may be
            // null.
            this.ExternalIdText = this.CreateNullableStringColumn("ExternalIdText", 450,true, false, null);
            this.ExternalId = this.CreateNullableInt64Column("ExternalId");
            this.ExternalType = this.CreateInt16Column("ExternalType");
            // The five counters are non-null with a default of 0, so an insert that omits them
            // starts each count at zero rather than failing.
            this.ActivityExecutionsCount = this.CreateInt32Column("ActivityExecutionsCount", ColumnMeta.DefaultValue(0));
            this.ActivityExecutionsInProgressCount = this.CreateInt32Column("ActivityExecutionsInProgressCount", ColumnMeta.DefaultValue(0));
            this.ActivityExecutionsSucceededCount = this.CreateInt32Column("ActivityExecutionsSucceededCount", ColumnMeta.DefaultValue(0));
            this.ActivityExecutionsFailedCount = this.CreateInt32Column("ActivityExecutionsFailedCount", ColumnMeta.DefaultValue(0));
            this.ActivityArtefactsCount = this.CreateInt32Column("ActivityArtefactsCount", ColumnMeta.DefaultValue(0));

            // Each index pairs one form of external id with CreatedAt, serving lookups by external
            // id narrowed or ordered by creation time.
            this.AddIndex(this.ExternalId, this.CreatedAt);
            this.AddIndex(this.ExternalIdText, this.CreatedAt);
        }

        public GuidTableColumn ActivityId { get; }

        public Int32TableColumn Id { get; }

        public DateTimeOffsetTableColumn CreatedAt { get; }

        public Int16TableColumn Type { get; }

        public StringTableColumn Name { get; }

        public Int32TableColumn Order { get; }

        public NullableStringTableColumn ExternalIdText { get; }

        public NullableInt64TableColumn ExternalId { get; }

        public Int16TableColumn ExternalType { get; }

        public DateTimeOffsetTableColumn StartTime { get; }

        public NullableDateTimeOffsetTableColumn EndTime { get; }
        
        public Int16TableColumn ProgressState { get; }
        
        public Int16TableColumn ResultState { get; }

        public NullableStringTableColumn ResultStateDescription { get; }

        public Int32TableColumn ActivityExecutionsCount { get; }

        public Int32TableColumn ActivityExecutionsInProgressCount { get; }

        public Int32TableColumn ActivityExecutionsSucceededCount { get; }

        public Int32TableColumn ActivityExecutionsFailedCount { get; }

        public Int32TableColumn ActivityArtefactsCount { get; }
    }
}
