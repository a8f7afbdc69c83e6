/*
 * Adds a required LogClaims flag to IdentitySettings and sets SecurityUsers.Source for every
 * existing user.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IOT7564_5 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.IdentitySettings", "LogClaims", c => c.Boolean(nullable: false));
            // Every user is first set to local. The next update then moves users with no password
            // hash to identity, so the two updates must run in this order.
            Sql("UPDATE dbo.SecurityUsers SET Source = 'local'");
            Sql("UPDATE dbo.SecurityUsers SET Source = 'identity' where PasswordHash is null");
        }
        
        public override void Down()
        {
            DropColumn("dbo.IdentitySettings", "LogClaims");
        }
    }
}
