/*
 * Creates UserPreferences, whose rows optionally belong to an AspNetUsers user, and removes it
 * again on downgrade.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT5343 : DbMigration
    {
        public override void Up()
        {
            // UserId is capped at 128 characters, the length of the ASP.NET Identity user key it
            // references, is nullable, and is indexed for lookups by user.
            CreateTable(
                "dbo.UserPreferences",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        PreferenceKey = c.String(),
                        Preference = c.String(),
                        PreferenceType = c.String(),
                        UserId = c.String(maxLength: 128),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.AspNetUsers", t => t.UserId)
                .Index(t => t.UserId);
            
        }
        
        public override void Down()
        {
            // The constraint and index are removed before the table itself.
            DropForeignKey("dbo.UserPreferences", "UserId", "dbo.AspNetUsers");
            DropIndex("dbo.UserPreferences", new[] { "UserId" });
            DropTable("dbo.UserPreferences");
        }
    }
}
