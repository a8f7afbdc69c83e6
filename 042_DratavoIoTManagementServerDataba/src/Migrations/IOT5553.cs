using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT5553 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT5553));

        string IMigrationMetadata.Id
        {
            get { return "201907251430333_IOT-5553"; }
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
            AddColumn("dbo.SavedReportQueryDevices", "GroupIds", c => c.String());
            AddColumn("dbo.SavedReportQueryDevices", "DeviceTypeId", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.SavedReportQueryDevices", "DeviceTypeId");
            DropColumn("dbo.SavedReportQueryDevices", "GroupIds");
        }
    }
}
