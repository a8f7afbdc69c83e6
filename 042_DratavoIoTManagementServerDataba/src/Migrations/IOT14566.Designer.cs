using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT14566 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14566));

        public override void Up()
        {
            AddColumn("dbo.Certificates", "IsRenewed", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Certificates", "RenewOfCertificateId", c => c.Int(nullable: true));
        }

        public override void Down()
        {
            DropColumn("dbo.Certificates", "RenewOfCertificateId");
            DropColumn("dbo.Certificates", "IsRenewed");
        }

        string IMigrationMetadata.Id
        {
            get { return "202209061415104_IOT-14566"; }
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
