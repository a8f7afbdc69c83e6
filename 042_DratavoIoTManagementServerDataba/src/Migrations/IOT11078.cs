namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT11078 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReportSchedules", "TimeZoneId", c => c.String(maxLength: 50));
        }
        
        public override void Down()
        {
        }
    }
}
