using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT4740 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.Licenses", "ActivationId", c => c.Int(nullable: false));
            AlterColumn("dbo.Licenses", "LicenseId", c => c.Int(nullable: false));
            DropColumn("dbo.Licenses", "OrderNumber");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Licenses", "OrderNumber", c => c.String(maxLength: 256));
            AlterColumn("dbo.Licenses", "LicenseId", c => c.String(maxLength: 100));
            DropColumn("dbo.Licenses", "ActivationId");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201904101732127_IOT-4740"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        readonly ResourceManager Resources = new ResourceManager(typeof(IOT4740));
    }
}
