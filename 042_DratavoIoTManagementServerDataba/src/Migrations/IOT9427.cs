using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Infrastructure;
using System.Runtime.CompilerServices;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT9427 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT9427));

        public override void Up()
        {
            Sql("INSERT INTO FeatureToggles values ('NetworkInventoryService', 0)");
        }

        public override void Down()
        {
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202011030433305_IOT-9427"; }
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
