using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT5547 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT5547));

        string IMigrationMetadata.Id
        {
            get { return "201907221704460_IOT-5547"; }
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
            AddColumn("dbo.AutoEnrollmentSchedules", "IsDisabled", c => c.Boolean(nullable: false));
            AddColumn("dbo.AutoEnrollmentSchedules", "HasRun", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.AutoEnrollmentSchedules", "HasRun");
            DropColumn("dbo.AutoEnrollmentSchedules", "IsDisabled");
        }
    }
}
