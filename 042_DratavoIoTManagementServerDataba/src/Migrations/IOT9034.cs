namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    using Dratavo.Connect.ManagementServer.DataStructures.Settings;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT9034 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT9034));

        public override void Up()
        {
            CreateTable(
                "dbo.FeatureToggles",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        FeatureName = c.String(),
                        Enabled = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            Sql($"INSERT INTO FeatureToggles values ('MetTraxForAndroid', 0)");
        }
        
        public override void Down()
        {
            DropTable("dbo.FeatureToggles");
        }

        string IMigrationMetadata.Id
        {
            get { return "202009221424560_IOT-9034"; }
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
