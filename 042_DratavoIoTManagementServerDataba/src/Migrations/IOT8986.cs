using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Infrastructure;
using System.Runtime.CompilerServices;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT8986 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT8986));

        public override void Up()
        {
            AddColumn("dbo.PropertyBasedGroupMapings", "Name", c => c.String());
            AddColumn("dbo.PropertyBasedGroupMapings", "FqdnMatch", c => c.String());
            AddColumn("dbo.PropertyBasedGroupMapings", "CreatedByUserId", c => c.Int(nullable: false));
            AddColumn("dbo.PropertyBasedGroupMapings", "CreationDate", c => c.DateTimeOffset(nullable: false, precision: 7));
            AlterColumn("dbo.PropertyBasedGroupMapings", "DevicePropertyName", c => c.String());
            CreateIndex("dbo.PropertyBasedGroupMapings", "CreatedByUserId");
            Sql("UPDATE dbo.PropertyBasedGroupMapings SET CreatedByUserId = (SELECT MIN(Id) FROM dbo.SecurityUsers) WHERE EXISTS (SELECT 1 FROM dbo.SecurityUsers)");
            AddForeignKey("dbo.PropertyBasedGroupMapings", "CreatedByUserId", "dbo.SecurityUsers", "Id", cascadeDelete: true);
        }

        public override void Down()
        {
            DropForeignKey("dbo.PropertyBasedGroupMapings", "CreatedByUserId", "dbo.SecurityUsers");
            DropIndex("dbo.PropertyBasedGroupMapings", new[] { "CreatedByUserId" });
            AlterColumn("dbo.PropertyBasedGroupMapings", "DevicePropertyName", c => c.Int(nullable: false));
            DropColumn("dbo.PropertyBasedGroupMapings", "CreationDate");
            DropColumn("dbo.PropertyBasedGroupMapings", "CreatedByUserId");
            DropColumn("dbo.PropertyBasedGroupMapings", "FqdnMatch");
            DropColumn("dbo.PropertyBasedGroupMapings", "Name");
        }

        string IMigrationMetadata.Id
        {
            get { return "202010021320573_IOT-8986"; }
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
