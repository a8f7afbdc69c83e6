using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblClusterManagementServers : TableBase
    {
        public TblClusterManagementServers() : this(Alias.Auto)
        {
        }

        public TblClusterManagementServers(Alias alias) : base("dbo", "ClusterManagementServers", alias)
        {
            // Variable-length Unicode of at most 128 characters; any column referencing it needs
            // the same definition.
            ComponentId = CreateStringColumn("ComponentId", 128, isUnicode: true, isFixed: false, ColumnMeta.PrimaryKey());
            ComponentMode = CreateInt32Column("ComponentMode");
            NetworkHost = CreateNullableStringColumn("NetworkHost");
            NetworkPort = CreateInt32Column("NetworkPort");
            // This is a plain DateTime without an offset, unlike MaintenanceFinishTime, so the
            // column does not record its time zone.
            LastActivityTime = CreateDateTimeColumn("LastActivityTime");
            Weight = CreateInt32Column("Weight");
            Disabled = CreateBooleanColumn("Disabled");
            DisabledReasons = CreateInt64Column("DisabledReasons");
            ProductVersion = CreateNullableStringColumn("ProductVersion");
            MaintenanceFinishTime = CreateNullableDateTimeOffsetColumn("MaintenanceFinishTime");
        }

        public StringTableColumn ComponentId { get; }

        public Int32TableColumn ComponentMode { get; }

        public NullableStringTableColumn NetworkHost { get; }

        public Int32TableColumn NetworkPort { get; }

        public DateTimeTableColumn LastActivityTime { get; }

        public Int32TableColumn Weight { get; }

        public BooleanTableColumn Disabled { get; }

        public Int64TableColumn DisabledReasons { get; }

        public NullableStringTableColumn ProductVersion { get; }

        public NullableDateTimeOffsetTableColumn MaintenanceFinishTime { get; }
    }
}
