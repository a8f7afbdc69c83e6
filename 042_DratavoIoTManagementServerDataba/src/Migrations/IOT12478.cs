/*
 * Adds an optional Name text column, capped at 150 characters, to identity settings; Down removes
 * it along with any stored names.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT12478 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.IdentitySettings", "Name", c => c.String(maxLength: 150));
        }
        
        public override void Down()
        {
            DropColumn("dbo.IdentitySettings", "Name");
        }
    }
}
