/*
 * Drops Type and DeviceNamesString from RuleHistories after IOT8099CopyData has read them;
 * downgrading restores neither column.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT8099DeleteColumns : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.RuleHistories", "Type");
            DropColumn("dbo.RuleHistories", "DeviceNamesString");
        }
        
        public override void Down()
        {
        }
    }
}
