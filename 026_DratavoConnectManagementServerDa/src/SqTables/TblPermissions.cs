/*
 * Maps the dbo.Permissions table, which has two integer columns.
 */
using System.Data.Common;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblPermissions : TableBase
    {
        public TblPermissions()
            : this(Alias.Auto)
        {
        }

        public TblPermissions(Alias alias)
            : base(@"dbo", @"Permissions", alias)
        {
            // PermissionType is the primary key and must be supplied by the caller. Id is filled
            // by the database as an identity column but is not part of the key.
            PermissionType = CreateInt32Column("PermissionType", ColumnMeta.PrimaryKey());
            Id = CreateInt32Column("Id", ColumnMeta.Identity());
        }

        public Int32TableColumn PermissionType { get; }

        public Int32TableColumn Id { get; }
    }
}
