/*
 * Gives every security role a RolePermissions row for six permission types covering applications,
 * files and the application catalog. Up first registers those types in Permissions. It then
 * inserts one row for each role and type pair, skipping pairs that already exist. The enum members
 * are inlined into the SQL as integers through string interpolation.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Api;
using Dratavo.IoT.ManagementServer.DataStructures.SecurityUserRoles;
using System.Data.Entity.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public sealed partial class IOT14669 : DbMigration
    {
        public override void Up()
        {
            string sqlScript = $@"
            INSERT INTO [dbo].Permissions (PermissionType)
            VALUES
                ({(int)PermissionType.ViewApplications}),
                ({(int)PermissionType.ManageApplications}),
                ({(int)PermissionType.ViewFiles}),
                ({(int)PermissionType.ManageFiles}),
                ({(int)PermissionType.ViewApplicationCatalog}),
                ({(int)PermissionType.ManageApplicationCatalog})";
            // This must run before the second script, whose CROSS JOIN over Permissions can only
            // pair roles with the six types once their rows exist.
            Sql(sqlScript);

            // A new row gets AccessLevel 15 when the role's FileManagement row has the Manage bit
            // set, and 0 otherwise. For example, take a role whose FileManagement AccessLevel
            // includes Manage and which already holds ViewFiles. It gets five new rows at 15, and
            // its ViewFiles row stays as it was. A role with no FileManagement row, or one without
            // that bit, gets six rows at 0.
            sqlScript = $@"
            INSERT INTO [dbo].RolePermissions (RoleId, PermissionType, AccessLevel)
            SELECT 
	            [SR].Id, 
	            [P].PermissionType,
	            CASE WHEN 
                    EXISTS(
                        SELECT 1
                        FROM [dbo].RolePermissions
                            [_RP]
                        WHERE
                            [_RP].RoleId = [SR].Id
                            AND
                            [_RP].PermissionType = {(int)PermissionType.FileManagement}
                            AND
                            ([_RP].AccessLevel & {(int)PermissionAccessType.Manage}) > 0
                    )
		            THEN 15
		            ELSE 0 END
            FROM SecurityRoles
	            [SR]
            CROSS JOIN [Permissions]
	            [P]
            WHERE 
                NOT EXISTS(
	                SELECT 1 
	                FROM [dbo].RolePermissions
		                [__RP]
	                WHERE 
		                [__RP].RoleId = [SR].Id
		                AND
		                [__RP].PermissionType = [P].PermissionType
                )
                AND
                [P].PermissionType IN (
                    {(int)PermissionType.ViewApplications},
                    {(int)PermissionType.ManageApplications},
                    {(int)PermissionType.ViewFiles},
                    {(int)PermissionType.ManageFiles},
                    {(int)PermissionType.ViewApplicationCatalog},
                    {(int)PermissionType.ManageApplicationCatalog}
                )";
            Sql(sqlScript);
        }

        public override void Down()
        {
        }
    }
}
