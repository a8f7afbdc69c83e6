using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT14491 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14491));

        public override void Up()
        {
            AlterColumn("dbo.ClusterComponentsHealthState", "Timestamp", c => c.DateTimeOffset(nullable: false, precision: 7));
        }

        public override void Down()
        {
            AlterColumn("dbo.ClusterComponentsHealthState", "Timestamp", c => c.DateTime(nullable: false));
        }

        string IMigrationMetadata.Id
        {
            get { return "202208311347001_IOT-14491"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
