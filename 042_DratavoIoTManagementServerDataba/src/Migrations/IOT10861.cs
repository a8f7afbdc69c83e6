/*
 * Adds ActiveIpAddress to Devices as nullable text of at most 50 characters; Down drops the column
 * with its data.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT10861 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Devices", "ActiveIpAddress", c => c.String(maxLength: 50));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Devices", "ActiveIpAddress");
        }
    }
}
