/*
 * Creates the SecurityUserGroups table, which links users to groups through two required foreign
 * keys with an identity surrogate key. Down removes the foreign keys and indexes before dropping
 * the table, reversing Up.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT7564_3 : DbMigration
    {
        public override void Up()
        {
            // With cascadeDelete, deleting a user or a group also deletes its rows here. Only Id
            // is the key, so nothing stops the same user and group from being linked twice.
            CreateTable(
                "dbo.SecurityUserGroups",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SecurityUserId = c.Int(nullable: false),
                        SecurityGroupId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.SecurityGroups", t => t.SecurityGroupId, cascadeDelete: true)
                .ForeignKey("dbo.SecurityUsers", t => t.SecurityUserId, cascadeDelete: true)
                .Index(t => t.SecurityUserId)
                .Index(t => t.SecurityGroupId);
            
        }
        
        public override void Down()
        {
            // The foreign keys are dropped first, then the indexes on their columns, and finally
            // the table.
            DropForeignKey("dbo.SecurityUserGroups", "SecurityUserId", "dbo.SecurityUsers");
            DropForeignKey("dbo.SecurityUserGroups", "SecurityGroupId", "dbo.SecurityGroups");
            DropIndex("dbo.SecurityUserGroups", new[] { "SecurityGroupId" });
            DropIndex("dbo.SecurityUserGroups", new[] { "SecurityUserId" });
            DropTable("dbo.SecurityUserGroups");
        }
    }
}
