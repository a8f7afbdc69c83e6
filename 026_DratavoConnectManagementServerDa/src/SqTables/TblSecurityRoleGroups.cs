/*
 * Maps the SecurityRoleGroups table that links security roles to security groups for SqExpress
 * queries.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables {
    public class TblSecurityRoleGroups : TableBase {
        public TblSecurityRoleGroups() : this(Alias.Auto) {
        }

        public TblSecurityRoleGroups(Alias alias) : base("dbo", "SecurityRoleGroups", alias) {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            // Each link row has its own identity Id, so this mapping does not stop the same role
            // and group pair from being stored twice. Both foreign keys are indexed below for
            // lookups from either side.
            SecurityRoleId = CreateInt32Column(nameof(SecurityRoleId), ColumnMeta.ForeignKey<TblSecurityRoles>(t => t.Id));
            SecurityGroupId = CreateInt32Column(nameof(SecurityGroupId), ColumnMeta.ForeignKey<TblSecurityGroups>(t => t.Id));
            AddIndex(SecurityGroupId);
            AddIndex(SecurityRoleId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn SecurityRoleId { get; }

        public Int32TableColumn SecurityGroupId { get; }
    }
}
