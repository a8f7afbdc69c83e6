/*
 * Describes the dbo.ActivityInitiators table for SqExpress queries: the constructor registers each
 * column and both indexes on the TableBase, and the read-only properties expose those column
 * objects for building expressions. The parameterless constructor passes Alias.Auto to the aliased
 * one, so both build the same columns.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    using System;
    using SqExpress;

    public class TblActivityInitiators : TableBase
    {
        public TblActivityInitiators() : this(Alias.Auto)
        {
        }

        public TblActivityInitiators(Alias alias) : base("dbo", "ActivityInitiators", alias)
        {
            // ActivityId and CreatedAt both carry PrimaryKey, forming one composite key; the Guid
            // is not an identity, so every insert must supply it.
            this.ActivityId = this.CreateGuidColumn("ActivityId", ColumnMeta.PrimaryKey());
            this.CreatedAt = this.CreateDateTimeOffsetColumn("CreatedAt", ColumnMeta.PrimaryKey());
            this.Type = this.CreateInt16Column("Type");
            this.Name = this.CreateStringColumn("Name", 450,true, false, null);
            this.ExternalIdText = this.CreateNullableStringColumn("ExternalIdText", 450,true, false, null);
            this.ExternalId = this.CreateNullableInt64Column("ExternalId");
            this.ExternalType = this.CreateInt16Column("ExternalType");

            this.AddIndex(this.ExternalId, this.CreatedAt);
            this.AddIndex(this.ExternalIdText, this.CreatedAt);
        }

        public GuidTableColumn ActivityId { get; }

        public DateTimeOffsetTableColumn CreatedAt { get; }

        public Int16TableColumn Type { get; }

        public StringTableColumn Name { get; }

        public NullableStringTableColumn ExternalIdText { get; }

        public NullableInt64TableColumn ExternalId { get; }

        public Int16TableColumn ExternalType { get; }
    }
}
