/*
 * Replaces the two tables added by IOT8984 with one PropertyBasedGroupMapings table. Each row maps
 * a device type, a language, a group id and a property name/value pair to a target device group,
 * with a priority and a flag. Up discards both older tables and their rows without copying
 * anything across. Down restores the older tables empty. This migration must run after IOT8984,
 * because Up drops the tables that IOT8984 creates.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT8984b : DbMigration
    {
        public override void Up()
        {
            DropTable("dbo.IpToGroups");
            DropTable("dbo.DeviceTypeToIpProperty");
            // GroupId stays as text, while TargetGroupId is an int key into DeviceGroups, so each
            // mapping holds both a text group id and a real group reference. Every text column is
            // capped at 128 characters.
            CreateTable(
                "dbo.PropertyBasedGroupMapings",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DeviceTypeId = c.Int(nullable: false),
                        Language = c.String(nullable: false, maxLength: 128),
                        GroupId = c.String(nullable: false, maxLength: 128),
                        PropertyName = c.String(nullable: false, maxLength: 128),
                        PropertyValue = c.String(nullable: false, maxLength: 128),
                        TargetGroupId = c.Int(nullable: false),
                        GroupPriority = c.Int(nullable: false),
                        IsDEPMode = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.DeviceTypes", t => t.DeviceTypeId, cascadeDelete: true)
                .ForeignKey("dbo.DeviceGroups", t => t.TargetGroupId, cascadeDelete: true)
                .Index(t => t.DeviceTypeId)
                .Index(t => t.TargetGroupId);
            
        }
        
        public override void Down()
        {
            // Undoes Up in reverse: keys and indexes go before the table, then the two tables Up
            // dropped come back empty, as IOT8984 created them, for IOT8984's Down to drop.
            DropForeignKey("dbo.PropertyBasedGroupMapings", "TargetGroupId", "dbo.DeviceGroups");
            DropForeignKey("dbo.PropertyBasedGroupMapings", "DeviceTypeId", "dbo.DeviceTypes");
            DropIndex("dbo.PropertyBasedGroupMapings", new[] { "TargetGroupId" });
            DropIndex("dbo.PropertyBasedGroupMapings", new[] { "DeviceTypeId" });
            DropTable("dbo.PropertyBasedGroupMapings");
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
            
            // Unlike DeviceTypeToIpProperty, this table gets no key or index, so its DeviceTypeId
            // remains free text.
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
        }
    }
}
