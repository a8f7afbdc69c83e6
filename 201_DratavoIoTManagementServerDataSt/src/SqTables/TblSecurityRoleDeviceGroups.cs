/*
 * Maps the SecurityRoleDeviceGroups link table, pairing security roles with device groups.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables {
    public class TblSecurityRoleDeviceGroups : TableBase {
        public TblSecurityRoleDeviceGroups() : this(Alias.Auto) {
        }

        public TblSecurityRoleDeviceGroups(Alias alias) : base("dbo", "SecurityRoleDeviceGroups", alias) {
            // The two columns together form the composite primary key, so each role and device
            // group pair is stored once. Each column is also indexed on its own below.
            SecurityRoleId = CreateInt32Column(nameof(SecurityRoleId), ColumnMeta.PrimaryKey().ForeignKey<TblSecurityRoles>(t => t.Id));
            DeviceGroupId = CreateInt32Column(nameof(DeviceGroupId), ColumnMeta.PrimaryKey().ForeignKey<TblDeviceGroups>(t => t.Id));
            
            AddIndex(DeviceGroupId);
            AddIndex(SecurityRoleId);
        }

        public Int32TableColumn SecurityRoleId { get; }

        public Int32TableColumn DeviceGroupId { get; }
    }
}
