using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT4550 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.AspNetUsers", "IsPasswordChangeRequired", c => c.Boolean(nullable: false));
            AddColumn("dbo.AspNetUsers", "LastLogin", c => c.DateTimeOffset(precision: 7));
            AddColumn("dbo.AspNetUsers", "LastPasswordChange", c => c.DateTimeOffset(precision: 7));
        }
        
        public override void Down()
        {
            DropColumn("dbo.AspNetUsers", "LastPasswordChange");
            DropColumn("dbo.AspNetUsers", "LastLogin");
            DropColumn("dbo.AspNetUsers", "IsPasswordChangeRequired");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201904101828476_IOT-4550"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        readonly ResourceManager Resources = new ResourceManager(typeof(IOT4550));
    }
}
