/*
 * Adds a required IsConnected flag to protocol instances, then sets it from existing data; Down
 * drops the flag.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT12592 : DbMigration
    {
        public override void Up()
        {
            // The false default fills existing rows, so the non-null column can exist before the
            // update runs.
            AddColumn("dbo.ProtocolInstances", "IsConnected", c => c.Boolean(nullable: false, defaultValue: false));
            Sql("UPDATE dbo.ProtocolInstances SET IsConnected = 1 WHERE ProtocolToProtocolAdapterId IS NOT NULL"); //Mark All Exiting Protocol Instances which are connected as connected
        }
        
        public override void Down()
        {
            DropColumn("dbo.ProtocolInstances", "IsConnected");
        }
    }
}
