namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-30225")]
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
