using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDeviceNotes : TableBase
    {
        public TblDeviceNotes() : this(Alias.Auto)
        {
        }

        public TblDeviceNotes(Alias alias) : base("dbo", "DeviceNotes", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            Description = CreateNullableStringColumn("Description");
            // DeviceId and UserId are both required foreign keys, so a note needs an existing
            // device and an existing user.
            DeviceId = CreateInt32Column("DeviceId", ColumnMeta.ForeignKey<TblDevices>(t => t.Id));
            EditDate = CreateDateTimeOffsetColumn("EditDate");
            // Icon is limited to 100 characters and Subject to 255, while Description has no
            // length given.
            Icon = CreateNullableStringColumn("Icon", 100);
            Subject = CreateNullableStringColumn("Subject", 255);
            UserId = CreateInt32Column("UserId", ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            AddIndex(DeviceId);
            AddIndex(UserId);
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn Description { get; }

        public Int32TableColumn DeviceId { get; }

        public DateTimeOffsetTableColumn EditDate { get; }

        public NullableStringTableColumn Icon { get; }

        public NullableStringTableColumn Subject { get; }

        public Int32TableColumn UserId { get; }
    }
}
