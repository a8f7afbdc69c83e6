/*
 * Replaces the RuleAlerts table with a new RuleHistories table tied to Rules through RuleId. Up
 * releases the foreign key and index on RuleAlerts, creates RuleHistories with its own key,
 * cascading foreign key and index, and then drops RuleAlerts. Down rebuilds RuleAlerts bare,
 * removes RuleHistories, and only then restores the RuleId index and foreign key on RuleAlerts.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT4319 : DbMigration
    {
        public override void Up()
        {
            // The constraint and index are removed first so that dropping RuleAlerts at the end
            // meets no dependent objects; no alert rows are copied into the new table.
            DropForeignKey("dbo.RuleAlerts", "RuleId", "dbo.Rules");
            DropIndex("dbo.RuleAlerts", new[] { "RuleId" });
            // Deleting a Rule also deletes its history rows, and ConfigDeployed is the only
            // required text column.
            CreateTable(
                "dbo.RuleHistories",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        RuleId = c.Int(nullable: false),
                        ActionTime = c.DateTimeOffset(nullable: false, precision: 7),
                        ActionName = c.String(),
                        Cause = c.String(),
                        Status = c.String(),
                        ConfigDeployed = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Rules", t => t.RuleId, cascadeDelete: true)
                .Index(t => t.RuleId);
            
            DropTable("dbo.RuleAlerts");
        }
        
        public override void Down()
        {
            // Key and index on RuleId are added only after RuleHistories is gone, and the old
            // alert rows cannot be restored.
            CreateTable(
                "dbo.RuleAlerts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        RuleId = c.Int(nullable: false),
                        DateTime = c.DateTimeOffset(nullable: false, precision: 7),
                        Title = c.String(),
                        Description = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            DropForeignKey("dbo.RuleHistories", "RuleId", "dbo.Rules");
            DropIndex("dbo.RuleHistories", new[] { "RuleId" });
            DropTable("dbo.RuleHistories");
            CreateIndex("dbo.RuleAlerts", "RuleId");
            AddForeignKey("dbo.RuleAlerts", "RuleId", "dbo.Rules", "Id", cascadeDelete: true);
        }
    }
}
