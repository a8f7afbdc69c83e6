namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    /// <summary>
    /// Service migrations
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT13930 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT13930));

        public override void Up()
        {
            CreateTable(
                "dbo.DeviceImages",
                c => new
                {
                    Id = c.Int(nullable: false, identity: true),
                    Name = c.String(maxLength: 150),
                    Content = c.Binary(),
                    Hash = c.String(),
                    ContentType = c.String(),
                    UseCount = c.Int(nullable: false),
                })
                .PrimaryKey(t => t.Id);
        }

        public override void Down()
        {
            DropTable("dbo.DeviceImages");
        }

        string IMigrationMetadata.Id => "202206161934293_IOT-13930";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");
    }
}
