using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT6247 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT6247));

        string IMigrationMetadata.Id => "201912050513253_IOT-6247";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");

        public override void Up()
        {
            CreateTable(
                "dbo.ConnectCertificates",
                c => new
                {
                    Id = c.Int(nullable: false),
                    Certificate = c.String(),
                    PrivateKey = c.String(),
                    CaCerificate = c.String(),
                    CrlCertificate = c.String(),
                })
                .PrimaryKey(t => t.Id);
        }
        
        public override void Down()
        {
            DropTable("dbo.ConnectCertificates");
        }
    }
}
