/*
 * Adds two tables to the schema through an Entity Framework migration: one mapping an IP address,
 * language and device type text to an old group id, and one naming a property per device type.
 * Down drops both again.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT8984 : DbMigration
    {
        public override void Up()
        {
            // IpToGroups stores DeviceTypeId as text with no foreign key, so its rows are not tied
            // to DeviceTypes rows and are not removed with them.
            CreateTable(
                "dbo.IpToGroups",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DeviceTypeId = c.String(nullable: false, maxLength: 128),
                        Language = c.String(nullable: false, maxLength: 128),
                        OldGroupId = c.String(nullable: false, maxLength: 128),
                        IpAddress = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.DeviceTypeToIpProperty",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DeviceTypeId = c.Int(nullable: false),
                        PropertyName = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.DeviceTypes", t => t.DeviceTypeId, cascadeDelete: true)
                .Index(t => t.DeviceTypeId);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.IpToGroups");
            DropTable("dbo.DeviceTypeToIpProperty");
        }
    }
}
