/*
 * Maps dbo.DeviceTypeInGroupMappings, a link table joining TblPropertyBasedGroupMapings rows to
 * TblDeviceTypes rows under an identity Id.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDeviceTypeInGroupMappings : TableBase
    {
        public TblDeviceTypeInGroupMappings() : this(Alias.Auto)
        {
        }

        public TblDeviceTypeInGroupMappings(Alias alias) : base("dbo", "DeviceTypeInGroupMappings", alias)
        {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            GroupMappingId = CreateInt32Column(nameof(GroupMappingId), ColumnMeta.ForeignKey<TblPropertyBasedGroupMapings>(t => t.Id));
            DeviceTypeId = CreateInt32Column(nameof(DeviceTypeId), ColumnMeta.ForeignKey<TblDeviceTypes>(t => t.Id));
            // Each foreign key column is indexed separately so joins from either table can seek;
            // no unique constraint covers the pair.
            AddIndex(DeviceTypeId);
            AddIndex(GroupMappingId);
        }

        public Int32TableColumn Id { get; }
        public Int32TableColumn GroupMappingId { get; }
        public Int32TableColumn DeviceTypeId { get; }
    }
}
