using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.DeviceTypeDefinition.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class InitialDtdDb : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(InitialDtdDb));

        string IMigrationMetadata.Id
        {
            get { return "202206271609366_InitialDtdDb"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            CreateTable(
                "dbo.DtdPackages",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DtdJson = c.Binary(),
                        LastUpdated = c.DateTimeOffset(nullable: false, precision: 7),
                        DtdMetadata = c.String(),
                    })
                .PrimaryKey(t => t.Id);
        }
        
        public override void Down()
        {
            DropTable("dbo.DtdPackages");
        }
    }
}
