namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    /// <summary>
    /// IOT13770 role device groups
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT13770roledevicegroups : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT13770roledevicegroups));
        
        public override void Up()
        {
            CreateTable(
                "dbo.SecurityRoleDeviceGroups",
                c => new
                    {
                        SecurityRoleId = c.Int(nullable: false),
                        DeviceGroupId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.SecurityRoleId, t.DeviceGroupId })
                .ForeignKey("dbo.DeviceGroups", t => t.DeviceGroupId, cascadeDelete: true)
                .ForeignKey("dbo.SecurityRoles", t => t.SecurityRoleId, cascadeDelete: true)
                .Index(t => t.SecurityRoleId)
                .Index(t => t.DeviceGroupId);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.SecurityRoleDeviceGroups", "SecurityRoleId", "dbo.SecurityRoles");
            DropForeignKey("dbo.SecurityRoleDeviceGroups", "DeviceGroupId", "dbo.DeviceGroups");
            DropIndex("dbo.SecurityRoleDeviceGroups", new[] { "DeviceGroupId" });
            DropIndex("dbo.SecurityRoleDeviceGroups", new[] { "SecurityRoleId" });
            DropTable("dbo.SecurityRoleDeviceGroups");
        }

        string IMigrationMetadata.Id => "202206231643465_IOT-13770-role-device-groups";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");       
    }
}
