using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT9831 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT9831));

        string IMigrationMetadata.Id => "202012161751185_IOT-9831";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");

        public override void Up()
        {
            CreateTable(
                "dbo.InventoryDevices",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Udid = c.String(nullable: false, maxLength: 15),
                        SerialNumber = c.String(nullable: false, maxLength: 20),
                        DeviceIpAddress = c.String(maxLength: 256),
                        DeviceId = c.Int(nullable: false),
                        UserName = c.String(maxLength: 256),
                        DomainName = c.String(maxLength: 256),
                        ProtocolAdapterId = c.Int(),
                        CreatedTimeStamp = c.DateTimeOffset(nullable: false, precision: 7),
                        AdditionalInfo = c.String(maxLength: 1024),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Devices", t => t.DeviceId, cascadeDelete: true)
                .ForeignKey("dbo.ProtocolAdapters", t => t.ProtocolAdapterId, cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.InventoryDevices", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.InventoryDevices", "DeviceId", "dbo.Devices");
            DropTable("dbo.InventoryDevices");
        }
    }
}
