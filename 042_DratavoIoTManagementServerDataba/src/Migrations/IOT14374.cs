/*
 * Adds a non-nullable IsLoggedIn boolean column to SecurityUsers on upgrade and drops it on
 * rollback.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT14374 : DbMigration
    {
        public override void Up()
        {
            // The column is non-nullable, so rows that already exist take the boolean default.
            AddColumn("dbo.SecurityUsers", "IsLoggedIn", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.SecurityUsers", "IsLoggedIn");
        }
    }
}
