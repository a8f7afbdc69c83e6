namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    /// <summary>
    /// This migration was generated from Git Hash: 22274cc18c56b5cd0d9c628d0de7f89bf35d5ccf.
    /// </summary> 
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT14666devtypeperm : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "dbo.DeviceTypeClosure",
                c => new
                    {
                        Id = c.Int(nullable: false),
                        ParentId = c.Int(nullable: false),
                        Depth = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.Id, t.ParentId })
                .Index(t => t.ParentId);
            
            CreateTable(
                "dbo.SecurityRoleDeviceTypes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SecurityRoleId = c.Int(nullable: false),
                        DeviceTypeId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.SecurityRoles", t => t.SecurityRoleId, cascadeDelete: true)
                .Index(t => t.SecurityRoleId);
            
            AddNewPermissions();

            Sql(@"IF EXISTS (SELECT * FROM sys.objects WHERE type = 'P' AND name = 'GetDeviceTypesFromGroupsAndUser') DROP PROCEDURE dbo.GetDeviceTypesFromGroupsAndUser");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.SecurityRoleDeviceTypes", "SecurityRoleId", "dbo.SecurityRoles");
            DropIndex("dbo.SecurityRoleDeviceTypes", new[] { "SecurityRoleId" });
            DropIndex("dbo.DeviceTypeClosure", new[] { "ParentId" });
            DropTable("dbo.SecurityRoleDeviceTypes");
            DropTable("dbo.DeviceTypeClosure");
            DeleteNewPermissions();

            string down =
                "CREATE PROCEDURE [dbo].[GetDeviceTypesFromGroupsAndUser]\r\n" +
                "    @RequestedGroupIds dbo.IdList ReadOnly,\r\n" +
                "\t@UserId int\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "\tSET NOCOUNT ON;\r\n" +
                "\r\n" +
                "\t-- no specific role/groups means user has access to all groups\r\n" +
                "\tIF EXISTS (\r\n" +
                "\t\tselect * from \r\n" +
                "\t\tSecurityUserRoles SUR left join \r\n" +
                "\t\tSecurityRoleDeviceGroups SRDG on SUR.SecurityRoleId = SRDG.SecurityRoleId\r\n" +
                "\t\twhere SUR.SecurityUserId = @UserId and DeviceGroupid is null\r\n" +
                "\t) BEGIN\r\n" +
                "\t\t-- all group access\r\n" +
                "\t\tselect distinct D.DeviceTypeId from\r\n" +
                "\t\t\tDeviceGroupClosure DGC inner join \t\t\r\n" +
                "\t\t\tDeviceInDeviceGroups DIDG on DGC.Id = DIDG.DeviceGroupId\r\n" +
                "\t\t\tinner join Devices D on DIDG.DeviceId = D.Id\r\n" +
                "\t\twhere DGC.ParentId in (Select Id from @RequestedGroupIds)\r\n" +
                "\t\t\t\r\n" +
                "\tEND ELSE BEGIN\r\n" +
                "\t\t-- restricted groups access\r\n" +
                "\t\tselect distinct D.DeviceTypeId from \t\t\r\n" +
                "\t\t\tSecurityUserRoles SUR inner join \r\n" +
                "\t\t\tSecurityRoleDeviceGroups SRDG on SUR.SecurityRoleId = SRDG.SecurityRoleId inner join\r\n" +
                "\t\t\tDeviceGroupClosure PDGC on SRDG.DeviceGroupId = PDGC.ParentId inner join\r\n" +
                "\t\t\tDeviceGroupClosure DGC on PDGC.Id = DGC.Id inner join \r\n" +
                "\t\t\tDeviceInDeviceGroups DIDG on DGC.Id = DIDG.DeviceGroupId\r\n" +
                "\t\t\tinner join Devices D on DIDG.DeviceId = D.Id\r\n" +
                "\t\twhere DGC.ParentId in (Select Id from @RequestedGroupIds)\r\n" +
                "\t\tand SUR.SecurityUserId = @UserId\r\n" +
                "\tEND    \r\n" +
                "END";

            Sql(down);
        }

        private void AddNewPermissions()
        {
            int deviceTypeButtonViewPerm = 23;
            int deviceTypeActionsViewPerm = 24;

            string permissionSql = $@"
            MERGE INTO [Permissions] T 
            USING (VALUES ({deviceTypeButtonViewPerm}), ({deviceTypeActionsViewPerm})) AS S(NewPermissionType) 
            ON T.PermissionType = S.NewPermissionType
            WHEN NOT MATCHED BY TARGET THEN
            INSERT (PermissionType) VALUES (NewPermissionType);";
            Sql(permissionSql);


            string devTypeBtnPermSql = $@"
            MERGE INTO RolePermissions T
            USING
            (
	            SELECT 
		            SR.Id RoleId,
		            {deviceTypeButtonViewPerm} PermissionType,
		            CASE WHEN [ROLE_WITH_GROUPS].Id IS NULL THEN 15 ELSE 0 END as AccessLevel
	            FROM SecurityRoles SR
	            LEFT JOIN
	            (
		            SELECT _SR.Id 
		            FROM SecurityRoles _SR
		            WHERE EXISTS (SELECT 1 FROM SecurityRoleDeviceGroups _SRT WHERE _SRT.SecurityRoleId = _SR.Id)
	            ) 
		            [ROLE_WITH_GROUPS] ON
		            [ROLE_WITH_GROUPS].Id = SR.Id
            ) AS S
            ON T.RoleId = S.RoleId AND T.PermissionType = S.PermissionType
            WHEN MATCHED THEN 
	            UPDATE SET T.AccessLevel = S.AccessLevel
            WHEN NOT MATCHED BY TARGET THEN 
	            INSERT (RoleId, PermissionType, AccessLevel)
	            VALUES (RoleId, PermissionType, AccessLevel);";
            Sql(devTypeBtnPermSql);


            string devTypeActionsPermSql = $@"
            MERGE INTO RolePermissions T
            USING
            (
	            SELECT 
		            SR.Id RoleId,
		            {deviceTypeActionsViewPerm} PermissionType,
		            CASE WHEN [ROLE_WITH_TYPES].Id IS NULL THEN 15 ELSE 0 END as AccessLevel
	            FROM SecurityRoles SR
	            LEFT JOIN
	            (
		            SELECT _SR.Id 
		            FROM SecurityRoles _SR
		            WHERE EXISTS (SELECT 1 FROM SecurityRoleDeviceTypes _SRT WHERE _SRT.SecurityRoleId = _SR.Id)
	            ) 
		            [ROLE_WITH_TYPES] ON
		            [ROLE_WITH_TYPES].Id = SR.Id
            ) AS S
            ON T.RoleId = S.RoleId AND T.PermissionType = S.PermissionType
            WHEN MATCHED THEN 
	            UPDATE SET T.AccessLevel = S.AccessLevel
            WHEN NOT MATCHED BY TARGET THEN 
	            INSERT (RoleId, PermissionType, AccessLevel)
	            VALUES (RoleId, PermissionType, AccessLevel);";
            Sql(devTypeActionsPermSql);
        }

        private void DeleteNewPermissions()
        {
            int deviceTypeButtonViewPerm = 23;
            int deviceTypeActionsViewPerm = 24;

            string deleteSql = $@"DELETE Permissions WHERE PermissionType IN ({deviceTypeButtonViewPerm}, {deviceTypeActionsViewPerm})";
            Sql(deleteSql);
        }


        string IMigrationMetadata.Id { get { return "202212201757282_IOT-14666-dev-type-perm"; } }
        string IMigrationMetadata.Source { get { return null; } }
        string IMigrationMetadata.Target { get { return Resources.GetString("Target"); } }

        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14666devtypeperm));
    }
}
