using System.Data.Entity.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    /// <summary>
    /// Rename AspNetUser->SecurityUser properties to reflect new source of authenticated users, which may not be Identity server.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class Identity4 : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.SecurityUsers", "IdentityId", c => c.Int());
            DropColumn("dbo.SecurityUsers", "Source");
        }
        
        public override void Down()
        {
            AddColumn("dbo.SecurityUsers", "Source", c => c.String(maxLength: 128));
            DropColumn("dbo.SecurityUsers", "IdentityId");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "201912280332562_Identity4"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return ((System.Resources.ResourceManager)Resources).GetString("Target"); }
        }

        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(Identity4));
    }
}
