/*
 * Registers three bulk-operation permission types and grants them to existing security roles. Up
 * runs two SQL batches in order. The first inserts the permission rows. The second cross-joins
 * roles with those permissions to build the missing role grants. Enum values are cast to int and
 * interpolated into the script, so the SQL holds plain integer literals.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT13977 : DbMigration
    {
        public override void Up()
        {
            // Inserts the three new permission rows without checking whether they already exist.
            var addPermissionsScript =
                $@"
            INSERT INTO [dbo].Permissions (PermissionType)
            VALUES
                ({(int)PermissionType.BulkUpgradeAgent}),
                ({(int)PermissionType.BulkInstallClonedProfile}),
                ({(int)PermissionType.BulkUpgradeClonedProfile})";

            // The false argument keeps the batch inside the migration's transaction rather than
            // suppressing it.
            Sql(addPermissionsScript, false);

            // Pairs every SecurityRoles row with the three new permission types and skips any pair
            // that already has a RolePermissions row. CASE takes the first matching branch.
            // BulkUpgradeAgent always gets the full Create|Update|Delete|Read mask.
            // BulkInstallClonedProfile gets the full mask only if the role already holds
            // CloneProfiles with the Read bit set; otherwise it gets Update alone.
            // BulkUpgradeClonedProfile falls to ELSE 0. The EXISTS branch must stay above the
            // plain BulkInstallClonedProfile branch, or it would never match.
            var addPermissionToRolesScript =
                $@"
            INSERT INTO [dbo].RolePermissions (RoleId, PermissionType, AccessLevel)
            SELECT 
	            [SR].Id, 
	            [P].PermissionType,
	            CASE
                    WHEN [P].PermissionType = {(int)PermissionType.BulkUpgradeAgent}
                        THEN {(int)AccessLevel.Create | (int)AccessLevel.Update | (int)AccessLevel.Delete | (int)AccessLevel.Read}
                    WHEN [P].PermissionType = {(int)PermissionType.BulkInstallClonedProfile}
                        AND EXISTS(
                            SELECT 1
                            FROM [dbo].RolePermissions
                                [_RP]
                            WHERE
                                [_RP].RoleId = [SR].Id
                                AND
                                [_RP].PermissionType = {(int)PermissionType.CloneProfiles}
                                AND
                                ([_RP].AccessLevel & {(int)AccessLevel.Read}) > 0
                        )
                        THEN {(int)AccessLevel.Create | (int)AccessLevel.Update | (int)AccessLevel.Delete | (int)AccessLevel.Read}
                    WHEN [P].PermissionType = {(int)PermissionType.BulkInstallClonedProfile}
                        THEN {(int)AccessLevel.Update}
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
                [P].PermissionType IN ({(int)PermissionType.BulkUpgradeAgent},{(int)PermissionType.BulkInstallClonedProfile},{(int)PermissionType.BulkUpgradeClonedProfile})";

            // Must run after the first batch, because the cross join only finds the new permission
            // types once their rows exist.
            Sql(addPermissionToRolesScript, false);
        }
        
        public override void Down()
        {
        }
    }
}
