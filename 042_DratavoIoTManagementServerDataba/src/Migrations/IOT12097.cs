/*
 * Shrinks the maximum length of SecurityRoles.Name from 256 to 100 characters while keeping it
 * required.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IOT12097 : DbMigration
    {
        public override void Up()
        {
            // Rows whose Name is longer than 100 characters would make this alter fail on SQL
            // Server.
            AlterColumn("dbo.SecurityRoles", "Name", c => c.String(nullable: false, maxLength: 100));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.SecurityRoles", "Name", c => c.String(nullable: false, maxLength: 256));
        }
    }
}
