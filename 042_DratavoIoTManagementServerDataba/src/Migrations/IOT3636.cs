/*
 * Reshapes the RuleHistories table: Up adds an integer Type column, renames ActionName to
 * ActionMessage and drops Cause and Status, while Down undoes each step in mirrored order.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT3636 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.RuleHistories", "Type", c => c.Int(nullable: false));
            RenameColumn("dbo.RuleHistories", "ActionName", "ActionMessage");
            // Dropping Cause and Status discards their data, so Down can only bring them back as
            // empty nullable string columns.
            DropColumn("dbo.RuleHistories", "Cause");
            DropColumn("dbo.RuleHistories", "Status");
        }
        
        public override void Down()
        {
            AddColumn("dbo.RuleHistories", "Status", c => c.String());
            AddColumn("dbo.RuleHistories", "Cause", c => c.String());
            RenameColumn("dbo.RuleHistories", "ActionMessage", "ActionName");
            DropColumn("dbo.RuleHistories", "Type");
        }
    }
}
