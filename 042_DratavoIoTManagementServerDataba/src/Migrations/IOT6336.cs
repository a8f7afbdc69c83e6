using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT6336 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT6336));

        string IMigrationMetadata.Id => "201912022131247_IOT-6336";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");

        public override void Up()
        {
            // Drop the foreign key and index because they would be invalidated after modifying the column. They will be created again afterward.
            DropForeignKey("dbo.Devices", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.Devices", "ProtocolInstanceId", "dbo.ProtocolInstances");
            DropIndex("dbo.Devices", new[] { "ProtocolAdapterId" });
            DropIndex("dbo.Devices", new[] { "ProtocolInstanceId" });

            AlterColumn("dbo.Devices", "ProtocolAdapterId", c => c.Int());
            AlterColumn("dbo.Devices", "ProtocolInstanceId", c => c.Int());

            CreateIndex("dbo.Devices", "ProtocolAdapterId", false);
            CreateIndex("dbo.Devices", "ProtocolInstanceId", false);
            AddForeignKey("dbo.Devices", "ProtocolAdapterId", "dbo.ProtocolAdapters", "Id");
            AddForeignKey("dbo.Devices", "ProtocolInstanceId", "dbo.ProtocolInstances", "Id");
        }
        
        public override void Down()
        {
            // Drop the foreign key and index because they would be invalidated after modifying the column. They will be created again afterward.
            DropForeignKey("dbo.Devices", "ProtocolInstanceId", "dbo.ProtocolInstances");
            DropForeignKey("dbo.Devices", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropIndex("dbo.Devices", new[] { "ProtocolInstanceId" });
            DropIndex("dbo.Devices", new[] { "ProtocolAdapterId" });

            AlterColumn("dbo.Devices", "ProtocolInstanceId", c => c.Int(nullable: false));
            AlterColumn("dbo.Devices", "ProtocolAdapterId", c => c.Int(nullable: false));

            CreateIndex("dbo.Devices", "ProtocolInstanceId", false);
            CreateIndex("dbo.Devices", "ProtocolAdapterId", false);
            AddForeignKey("dbo.Devices", "ProtocolInstanceId", "dbo.ProtocolInstances", "Id", cascadeDelete: true);
            AddForeignKey("dbo.Devices", "ProtocolAdapterId", "dbo.ProtocolAdapters", "Id", cascadeDelete: true);
        }
    }
}
