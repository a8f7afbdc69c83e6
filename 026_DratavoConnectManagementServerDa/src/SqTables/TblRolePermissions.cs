/*
 * Maps dbo.RolePermissions, where each row gives a role from TblSecurityRoles an integer
 * AccessLevel for one permission type.
 */
using System.CodeDom.Compiler;
using SqExpress;
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblRolePermissions : SqExpress.TableBase
    {
        public TblRolePermissions()
            : this(SqExpress.Alias.Auto)
        {
        }

        public TblRolePermissions(SqExpress.Alias @alias)
            : base("dbo", "RolePermissions", @alias)
        {
            Id = base.CreateInt32Column("Id", SqExpress.ColumnMeta.PrimaryKey().Identity());
            AccessLevel = base.CreateInt32Column("AccessLevel");
            // The foreign key targets TblPermissions.PermissionType rather than an Id column, so
            // rows join on the permission type value itself.
            PermissionType = base.CreateInt32Column("PermissionType", SqExpress.ColumnMeta.ForeignKey<TblPermissions>(t => t.PermissionType));
            RoleId = base.CreateInt32Column("RoleId", SqExpress.ColumnMeta.ForeignKey<TblSecurityRoles>(t => t.Id));
            // Both foreign-key columns are indexed; no unique constraint is declared on the role
            // and permission pair.
            base.AddIndex(RoleId);
            base.AddIndex(PermissionType);
        }

        public SqExpress.Int32TableColumn Id { get; }
        public SqExpress.Int32TableColumn AccessLevel { get; }
        public SqExpress.Int32TableColumn PermissionType { get; }
        public SqExpress.Int32TableColumn RoleId { get; }
    }
}
