using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT4892 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.ApiRefreshTokens", "CreationDate", c => c.DateTimeOffset(nullable: false, precision: 7));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ApiRefreshTokens", "CreationDate");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201904021921308_IOT-4892"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        readonly ResourceManager Resources = new ResourceManager(typeof(IOT4892));
    }
}
