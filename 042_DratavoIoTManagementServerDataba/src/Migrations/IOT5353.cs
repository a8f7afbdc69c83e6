using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
    
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT5353 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT5353));

        string IMigrationMetadata.Id
        {
            get { return "201907161427073_IOT-5353"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            CreateTable(
                "dbo.ReportSchedules",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        AdminUserId = c.Int(nullable: false),
                        CreatedOn = c.DateTimeOffset(nullable: false, precision: 7),
                        DayOfWeek = c.Int(nullable: false),
                        OccurrencesId = c.Int(nullable: false),
                        RecurrenceTypeId = c.Int(nullable: false),
                        ExpirationDate = c.DateTime(nullable: false),
                        Email = c.String(),
                        Description = c.String(),
                        SavedReportQueryName = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
        }
        
        public override void Down()
        {
            DropTable("dbo.ReportSchedules");
        }
    }
}
