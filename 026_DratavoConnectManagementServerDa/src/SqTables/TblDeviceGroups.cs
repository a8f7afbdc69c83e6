using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDeviceGroups : TableBase
    {
        public TblDeviceGroups() : this(Alias.Auto)
        {
        }

        public TblDeviceGroups(Alias alias) : base("dbo", "DeviceGroups", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // GroupName and Tag are capped at 100 characters, and Description at 256.
            GroupName = CreateNullableStringColumn("GroupName", 100);
            Description = CreateNullableStringColumn("Description", 256);
            // This is a self-referencing foreign key, and null leaves the group without a parent.
            // The index on ParentId supports finding a group's children.
            ParentId = CreateNullableInt32Column("ParentId", ColumnMeta.ForeignKey<TblDeviceGroups>(t => t.Id));
            CreationDate = CreateDateTimeOffsetColumn("CreationDate");
            UserId = CreateNullableInt32Column("UserId", ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            Tag = CreateNullableStringColumn("Tag", 100);
            AddIndex(ParentId);
            AddIndex(UserId);
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn GroupName { get; }

        public NullableStringTableColumn Description { get; }

        public NullableInt32TableColumn ParentId { get; }

        public DateTimeOffsetTableColumn CreationDate { get; }

        public NullableInt32TableColumn UserId { get; }

        public NullableStringTableColumn Tag { get; }
    }
}
