/*
 * Adds a required text column named Type to the IdentityServerMetadatas and IdentitySettings
 * tables, and Down removes both columns again in reverse order.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IOT11158 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.IdentityServerMetadatas", "Type", c => c.String(nullable: false));
            AddColumn("dbo.IdentitySettings", "Type", c => c.String(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.IdentitySettings", "Type");
            DropColumn("dbo.IdentityServerMetadatas", "Type");
        }
    }
}
