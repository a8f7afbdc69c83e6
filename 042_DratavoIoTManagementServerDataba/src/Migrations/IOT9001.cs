using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Infrastructure;
using System.Runtime.CompilerServices;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT9001 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT9001));

        public override void Up()
        {
            AddColumn("dbo.ActionResultHistories", "CustomMessage", c => c.String());
        }

        public override void Down()
        {
            DropColumn("dbo.ActionResultHistories", "CustomMessage");
        }

        string IMigrationMetadata.Id
        {
            get { return "202010141637001_IOT-9001"; }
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
