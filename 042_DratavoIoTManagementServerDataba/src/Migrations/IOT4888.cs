using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT4888 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.AspNetUsers", "Anonymized", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.AspNetUsers", "Anonymized");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201904031835447_IOT-4888"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        readonly ResourceManager Resources = new ResourceManager(typeof(IOT4888));
    }
}
