/*
 * Replaces the DeviceTypeId and DevicePropertyName columns of PropertyBasedGroupMapings with a
 * separate DeviceTypeInGroupMappings table, so one group mapping can hold many device type and
 * property pairs. Up builds the new table, then drops the old columns. Down restores the columns
 * and drops the table. Neither direction copies rows, so values in the dropped columns or table
 * are lost.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System;
    using System.Data.Entity.Migrations;

    public partial class IOT9952 : DbMigration {
        public override void Up() {
            // The foreign key and index on DeviceTypeId must go before that column can be dropped
            // at the end of Up.
            DropForeignKey("dbo.PropertyBasedGroupMapings", "DeviceTypeId", "dbo.DeviceTypes");
            DropIndex("dbo.PropertyBasedGroupMapings", new[] { "DeviceTypeId" });
            // Both foreign keys cascade, so deleting a device type or a group mapping also deletes
            // its rows here.
            CreateTable(
                "dbo.DeviceTypeInGroupMappings",
                c => new {
                    Id = c.Int(nullable: false, identity: true),
                    GroupMappingId = c.Int(nullable: false),
                    DeviceTypeId = c.Int(nullable: false),
                    DevicePropertyName = c.String()
                })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.DeviceTypes", t => t.DeviceTypeId, cascadeDelete: true)
                .ForeignKey("dbo.PropertyBasedGroupMapings", t => t.GroupMappingId, cascadeDelete: true)
                .Index(t => t.GroupMappingId)
                .Index(t => t.DeviceTypeId);
            DropColumn("dbo.PropertyBasedGroupMapings", "DeviceTypeId");
            DropColumn("dbo.PropertyBasedGroupMapings", "DevicePropertyName");
        }
        
        public override void Down() {
            AddColumn("dbo.PropertyBasedGroupMapings", "DevicePropertyName", c => c.String());
            AddColumn("dbo.PropertyBasedGroupMapings", "DeviceTypeId", c => c.Int(nullable: false));
            // The new table's foreign keys and indexes are removed before DropTable.
            DropForeignKey("dbo.DeviceTypeInGroupMappings", "GroupMappingId", "dbo.PropertyBasedGroupMapings");
            DropForeignKey("dbo.DeviceTypeInGroupMappings", "DeviceTypeId", "dbo.DeviceTypes");
            DropIndex("dbo.DeviceTypeInGroupMappings", new[] { "DeviceTypeId" });
            DropIndex("dbo.DeviceTypeInGroupMappings", new[] { "GroupMappingId" });
            DropTable("dbo.DeviceTypeInGroupMappings");
            // These are rebuilt only after AddColumn has brought DeviceTypeId back.
            CreateIndex("dbo.PropertyBasedGroupMapings", "DeviceTypeId");
            AddForeignKey("dbo.PropertyBasedGroupMapings", "DeviceTypeId", "dbo.DeviceTypes", "Id", cascadeDelete: true);
        }
    }
}
