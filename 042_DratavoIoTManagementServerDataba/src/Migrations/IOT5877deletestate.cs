/*
 * Drops the text State column from Devices; downgrade re-adds it as a nullable string column
 * without its former values.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT5877deletestate : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.Devices", "State");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Devices", "State", c => c.String());
        }
    }
}
