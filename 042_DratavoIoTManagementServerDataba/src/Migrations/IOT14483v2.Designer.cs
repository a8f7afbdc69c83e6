using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT14483v2 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14483v2));

        public override void Up()
        {
            AlterColumn("dbo.ClusterManagementServers", "MaintenanceFinishTime", c => c.DateTimeOffset(precision: 7));
        }

        public override void Down()
        {
            AlterColumn("dbo.ClusterManagementServers", "MaintenanceFinishTime", c => c.DateTime());
        }

        string IMigrationMetadata.Id
        {
            get { return "202208241917552_IOT-14483v2"; }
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
