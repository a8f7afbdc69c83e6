using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDeviceInDeviceGroups : TableBase
    {
        public TblDeviceInDeviceGroups() : this(Alias.Auto)
        {
        }

        public TblDeviceInDeviceGroups(Alias alias) : base("dbo", "DeviceInDeviceGroups", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            DeviceId = CreateInt32Column("DeviceId", ColumnMeta.ForeignKey<TblDevices>(t => t.Id));
            DeviceGroupId = CreateInt32Column("DeviceGroupId", ColumnMeta.ForeignKey<TblDeviceGroups>(t => t.Id));
            // One index per foreign key serves lookups from either side of the link.
            AddIndex(DeviceGroupId);
            AddIndex(DeviceId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn DeviceId { get; }

        public Int32TableColumn DeviceGroupId { get; }
    }
}
