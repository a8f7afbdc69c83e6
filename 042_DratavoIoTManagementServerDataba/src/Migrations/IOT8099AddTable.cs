/*
 * Creates ActionResultHistories, where each row belongs to one RuleHistories row, and drops it
 * again on downgrade.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT8099AddTable : DbMigration
    {
        public override void Up()
        {
            // cascadeDelete removes these rows together with their parent RuleHistories row, and
            // the index on RuleHistoryId backs lookups by parent.
            CreateTable(
                "dbo.ActionResultHistories",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TimeStamp = c.DateTimeOffset(nullable: false, precision: 7),
                        ActionName = c.String(nullable: false),
                        DeviceNamesString = c.String(nullable: false),
                        ActionResultType = c.Int(nullable: false),
                        RuleHistoryId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.RuleHistories", t => t.RuleHistoryId, cascadeDelete: true)
                .Index(t => t.RuleHistoryId);
            
        }
        
        public override void Down()
        {
            // Undoes Up in reverse: the constraint first, then the index, then the table.
            DropForeignKey("dbo.ActionResultHistories", "RuleHistoryId", "dbo.RuleHistories");
            DropIndex("dbo.ActionResultHistories", new[] { "RuleHistoryId" });
            DropTable("dbo.ActionResultHistories");
        }
    }
}
