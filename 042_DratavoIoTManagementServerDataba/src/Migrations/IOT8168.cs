/*
 * Adds connection tracking to devices: a required ConnectionStatus code and two optional
 * timestamps for the last check and last update. Down drops the three columns in reverse order.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT8168 : DbMigration
    {
        public override void Up()
        {
            // EF6 fills existing rows with 0 before the update below changes them.
            AddColumn("dbo.Devices", "ConnectionStatus", c => c.Int(nullable: false));
            AddColumn("dbo.Devices", "LastConnectionCheckTime", c => c.DateTimeOffset(precision: 7));
            AddColumn("dbo.Devices", "LastConnectionUpdateTime", c => c.DateTimeOffset(precision: 7));
            Sql("UPDATE dbo.Devices SET ConnectionStatus = 1"); //Mark All Exiting Devices as connected
        }
        
        public override void Down()
        {
            DropColumn("dbo.Devices", "LastConnectionUpdateTime");
            DropColumn("dbo.Devices", "LastConnectionCheckTime");
            DropColumn("dbo.Devices", "ConnectionStatus");
        }
    }
}
