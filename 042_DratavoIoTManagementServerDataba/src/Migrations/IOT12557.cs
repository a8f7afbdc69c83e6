namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    /// <summary>
    /// This migration was generated from Git Hash: 53d01e396a516918943ca5ebe622412ce6abfc4d.
    /// </summary> 
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT12557 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.IdentitySettings", "MetadataUrl", c => c.String());
            AddColumn("dbo.IdentitySettings", "MetadataFileName", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.IdentitySettings", "MetadataFileName");
            DropColumn("dbo.IdentitySettings", "MetadataUrl");
        }

        string IMigrationMetadata.Id { get { return "202212051858540_IOT-12557"; } }
        string IMigrationMetadata.Source { get { return null; } }
        string IMigrationMetadata.Target { get { return Resources.GetString("Target"); } }

        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT12557));
    }
}
