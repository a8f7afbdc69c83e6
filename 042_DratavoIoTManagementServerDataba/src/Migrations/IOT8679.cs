/*
 * Defines an Entity Framework 6 code-first migration. Up creates a table of fetch records, each
 * tied to one rule by RuleId and carrying a last-update timestamp. It also adds a nullable string
 * column for register API settings JSON to both the protocol definition and protocol instance
 * tables. Down removes all of these again.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT8679 : DbMigration
    {
        public override void Up()
        {
            // With cascade delete, removing a row from Rules also deletes its fetch rows, and
            // RuleId is indexed for lookups by rule.
            CreateTable(
                "dbo.RegistryServiceFetches",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        RuleId = c.Int(nullable: false),
                        LastUpdate = c.DateTimeOffset(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Rules", t => t.RuleId, cascadeDelete: true)
                .Index(t => t.RuleId);
            
            AddColumn("dbo.ProtocolDefinitions", "RegisterAPISettingsJson", c => c.String());
            AddColumn("dbo.ProtocolInstances", "RegisterAPISettingsJson", c => c.String());
        }
        
        public override void Down()
        {
            // The foreign key and index go before their table, so Down undoes Up in reverse order.
            DropForeignKey("dbo.RegistryServiceFetches", "RuleId", "dbo.Rules");
            DropIndex("dbo.RegistryServiceFetches", new[] { "RuleId" });
            DropColumn("dbo.ProtocolInstances", "RegisterAPISettingsJson");
            DropColumn("dbo.ProtocolDefinitions", "RegisterAPISettingsJson");
            DropTable("dbo.RegistryServiceFetches");
        }
    }
}
