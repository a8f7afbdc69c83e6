/*
 * Adds a required AutoCreateGroups flag to identity settings; existing rows get false, and Down
 * removes the column.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT13336 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.IdentitySettings", "AutoCreateGroups", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.IdentitySettings", "AutoCreateGroups");
        }
    }
}
