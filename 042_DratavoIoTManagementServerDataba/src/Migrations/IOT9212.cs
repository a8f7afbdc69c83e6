using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Infrastructure;
using System.Runtime.CompilerServices;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT9212 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT9212));

        public override void Up()
        {
            AlterColumn("dbo.Devices", "Name", c => c.String(maxLength: 150));
        }

        public override void Down()
        {
            AlterColumn("dbo.Devices", "Name", c => c.String(maxLength: 100));
        }

        string IMigrationMetadata.Id
        {
            get { return "202011231826502_IOT-9212"; }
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
