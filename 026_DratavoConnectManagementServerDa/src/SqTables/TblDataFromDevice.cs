using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDataFromDevice : TableBase
    {
        public TblDataFromDevice() : this(Alias.Auto)
        {
        }

        public TblDataFromDevice(Alias alias) : base("dbo", "DataFromDevice", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            ContentType = CreateNullableStringColumn("ContentType");
            // DeviceId, UserId and RuleId carry no foreign-key metadata, unlike the device columns
            // of TblDeviceNotes and TblDeviceInDeviceGroups. No reference constraint comes from
            // this class.
            DeviceId = CreateInt32Column("DeviceId");
            FileName = CreateNullableStringColumn("FileName");
            // At 512 characters, this is the only length-limited column here; the other strings
            // have no length given.
            FileStoreLocation = CreateNullableStringColumn("FileStoreLocation", 512);
            Purpose = CreateNullableStringColumn("Purpose");
            Size = CreateInt64Column("Size");
            UploadedOn = CreateDateTimeOffsetColumn("UploadedOn");
            UserId = CreateNullableInt32Column("UserId");
            RuleId = CreateNullableInt32Column("RuleId");
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn ContentType { get; }

        public Int32TableColumn DeviceId { get; }

        public NullableStringTableColumn FileName { get; }

        public NullableStringTableColumn FileStoreLocation { get; }

        public NullableStringTableColumn Purpose { get; }

        public Int64TableColumn Size { get; }

        public DateTimeOffsetTableColumn UploadedOn { get; }

        public NullableInt32TableColumn UserId { get; }

        public NullableInt32TableColumn RuleId { get; }
    }
}
