/*
 * Replaces the single ScheduleDateAndTime value on ReportSchedules with separate DayOfWeek and
 * DayOfMonth integer columns, and reverses that on downgrade.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT5874 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReportSchedules", "DayOfWeek", c => c.Int(nullable: false));
            AddColumn("dbo.ReportSchedules", "DayOfMonth", c => c.Int(nullable: false));
            // Dropped only after the new columns exist; its stored values are not converted into
            // them.
            DropColumn("dbo.ReportSchedules", "ScheduleDateAndTime");
        }
        
        public override void Down()
        {
            AddColumn("dbo.ReportSchedules", "ScheduleDateAndTime", c => c.DateTimeOffset(nullable: false, precision: 7));
            DropColumn("dbo.ReportSchedules", "DayOfMonth");
            DropColumn("dbo.ReportSchedules", "DayOfWeek");
        }
    }
}
