namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT11643 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Devices", "LastSeenTime", c => c.DateTimeOffset(precision: 7));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Devices", "LastSeenTime");
        }
    }
}
