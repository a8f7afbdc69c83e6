using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT14655 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14655));

        public override void Up()
        {
            AddColumn("dbo.Canvas", "Hidden", c => c.Boolean(nullable: false));
        }

        public override void Down()
        {
            DropColumn("dbo.Canvas", "Hidden");
        }

        string IMigrationMetadata.Id
        {
            get { return "202209081628267_IOT-14655"; }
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
