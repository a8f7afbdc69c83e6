using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT3262 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT3262));

        string IMigrationMetadata.Id => "201911212148110_IOT-3262";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");

        public override void Up()
        {
            CreateTable(
                "dbo.DeviceStatusFlagHistories",
                c => new
                {
                    Id = c.Int(nullable: false, identity: true),
                    DateTime = c.DateTimeOffset(nullable: false, precision: 7),
                    MessageId = c.Int(nullable: false),
                    UserId = c.Int(nullable: false),
                    PreviousStatus = c.Int(nullable: false),
                    Status = c.Int(nullable: false),
                    FlagDetails = c.String(maxLength: 128),
                })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.AspNetUsers", t => t.UserId)
                .Index(t => t.UserId);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.DeviceStatusFlagHistories", "UserId", "dbo.AspNetUsers");
            DropIndex("dbo.DeviceStatusFlagHistories", new[] { "UserId" });
            DropTable("dbo.DeviceStatusFlagHistories");
        }
    }
}
