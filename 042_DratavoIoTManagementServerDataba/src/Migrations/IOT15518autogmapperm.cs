/*
 * Data migration that registers the automatic group mapping permission type and grants it at
 * fullAccess to roles that already hold both administration and groups at fullAccess. Up runs its
 * two statements in order: the MERGE makes sure the permission type exists before the INSERT adds
 * role rows for it. The numeric fields are spliced into the SQL text by string interpolation.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IOT15518autogmapperm : DbMigration
    {
        private int autoGroupMappingPermType = 25;

        private int administrationPermType = 5;

        private int groupsPermType = 9;

        private int fullAccess = 15;
        public override void Up()
        {
            // The MERGE inserts the permission type only when no row with it exists, so running
            // this statement again adds no duplicate.
            var insertPermissionSql = $@"
            MERGE INTO dbo.[Permissions] T 
            USING (VALUES ({autoGroupMappingPermType})) AS S(PermissionType)
	            ON T.PermissionType = S.PermissionType
            WHEN NOT MATCHED BY TARGET THEN 
	            INSERT (PermissionType) VALUES (S.PermissionType);";

            Sql(insertPermissionSql);

            // This picks each security role that has administration and groups at fullAccess and
            // no row yet, at any level, for the new type. For example, a role with administration
            // at 15 but groups at a lower level gets nothing. NOT EXISTS keeps reruns from adding
            // duplicate grants.
            var insertAutoGroupMappingSql = $@"
            INSERT INTO dbo.RolePermissions 
	            (AccessLevel, PermissionType, RoleId)
            SELECT 
	            {fullAccess} AccessLevel,
	            {autoGroupMappingPermType} PermissionType,
	            [R].Id RoleId
            FROM dbo.SecurityRoles
	            [R]
            WHERE 
	            EXISTS
	            (
	                SELECT 1
		            FROM dbo.RolePermissions
			            [SUB_RP]
		            WHERE 
			            [SUB_RP].RoleId = [R].Id
			            AND
			            [SUB_RP].PermissionType = {administrationPermType}
			            AND
			            [SUB_RP].AccessLevel = {fullAccess}
	            )
	            AND
	            EXISTS
	            (
	                SELECT 1
		            FROM dbo.RolePermissions
			            [SUB_RP]
		            WHERE 
			            [SUB_RP].RoleId = [R].Id
			            AND
			            [SUB_RP].PermissionType = {groupsPermType}
			            AND
			            [SUB_RP].AccessLevel = {fullAccess}
	            )
	            AND
	            NOT EXISTS 
	            (
		            SELECT 1 
		            FROM dbo.RolePermissions
			            [SUB_RP]
		            WHERE 
			            [SUB_RP].RoleId = [R].Id
			            AND
			            [SUB_RP].PermissionType = {autoGroupMappingPermType}
	            )";
            Sql(insertAutoGroupMappingSql);
        }
        
        public override void Down()
        {
            var deletePermissionSql = $@"DELETE dbo.[Permissions] WHERE PermissionType = ${autoGroupMappingPermType}";
            Sql(deletePermissionSql);

            var deleteAutoGroupMappingSql = $@"DELETE dbo.RolePermissions WHERE PermissionType = ${autoGroupMappingPermType}";
            Sql(deleteAutoGroupMappingSql);
        }
    }
}
