/*
 * Maps the SecurityRoleDeviceTypes table, pairing security roles with device types under a
 * surrogate identity Id.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables {
    public class TblSecurityRoleDeviceTypes : TableBase {
        public TblSecurityRoleDeviceTypes() : this(Alias.Auto) {
        }

        public TblSecurityRoleDeviceTypes(Alias alias) : base("dbo", "SecurityRoleDeviceTypes", alias) {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            SecurityRoleId = CreateInt32Column(nameof(SecurityRoleId), ColumnMeta.ForeignKey<TblSecurityRoles>(t => t.Id));
            // Unlike SecurityRoleId, DeviceTypeId has no foreign key or index, so the database
            // does not check it against any device type table.
            DeviceTypeId = CreateInt32Column(nameof(DeviceTypeId));
            AddIndex(SecurityRoleId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn SecurityRoleId { get; }

        public Int32TableColumn DeviceTypeId { get; }
    }
}
