/*
 * Adds required ExportCsv and ExportPdf flags to ReportSchedules and sets every existing schedule
 * to CSV export on and PDF export off; Down drops both flags.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT7111 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReportSchedules", "ExportCsv", c => c.Boolean(nullable: false));
            AddColumn("dbo.ReportSchedules", "ExportPdf", c => c.Boolean(nullable: false));
            // These updates must run after both columns exist, and they leave existing schedules
            // exporting CSV only.
            Sql("UPDATE dbo.ReportSchedules SET ExportCsv = 1");
            Sql("UPDATE dbo.ReportSchedules SET ExportPdf = 0");
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReportSchedules", "ExportPdf");
            DropColumn("dbo.ReportSchedules", "ExportCsv");
        }
    }
}
