namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT8855 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT8855));

        public override void Up()
        {
            CreateIndex("dbo.Canvas", "DeviceTypeId");
        }
        
        public override void Down()
        {
            DropIndex("dbo.Canvas", new[] { "DeviceTypeId" });
        }

        string IMigrationMetadata.Id
        {
            get { return "202009091820302_IOT-8855"; }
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
