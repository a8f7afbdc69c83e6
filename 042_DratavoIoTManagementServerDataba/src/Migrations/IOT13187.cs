/*
 * Schema migration that adds a child table of attribute rows (name, value, attribute id) tied to
 * property-based group mappings, and adds two free-text columns to the mappings table. Down undoes
 * these steps in reverse dependency order.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT13187 : DbMigration
    {
        public override void Up()
        {
            // Each attribute row belongs to one mapping through MappingId, and cascadeDelete
            // removes its rows when that mapping is deleted. AttributeId is indexed but gets no
            // foreign key.
            CreateTable(
                "dbo.GroupMappingsCustomAttributes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        MappingId = c.Int(nullable: false),
                        AttributeName = c.String(maxLength: 256),
                        AttributeValue = c.String(),
                        AttributeId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PropertyBasedGroupMapings", t => t.MappingId, cascadeDelete: true)
                .Index(t => t.AttributeId);
            
            AddColumn("dbo.PropertyBasedGroupMapings", "Model", c => c.String());
            AddColumn("dbo.PropertyBasedGroupMapings", "Manufacturer", c => c.String());
        }
        
        public override void Down()
        {
            // The foreign key and the index are dropped first, so DropTable at the end removes a
            // table with no dependent constraints left.
            DropForeignKey("dbo.GroupMappingsCustomAttributes", "MappingId", "dbo.PropertyBasedGroupMapings");
            DropIndex("dbo.GroupMappingsCustomAttributes", new[] { "AttributeId" });
            DropColumn("dbo.PropertyBasedGroupMapings", "Manufacturer");
            DropColumn("dbo.PropertyBasedGroupMapings", "Model");
            DropTable("dbo.GroupMappingsCustomAttributes");
        }
    }
}
