/*
 * Adds the LastTransitionEval column to Rules when upgrading and removes it when downgrading.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT5203 : DbMigration
    {
        public override void Up()
        {
            // Nullable by default, so existing rules read as NULL.
            AddColumn("dbo.Rules", "LastTransitionEval", c => c.Boolean());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Rules", "LastTransitionEval");
        }
    }
}
