/*
 * Adds SecurityRoleGroups, a join table in which each row, with its own Id, links one
 * SecurityGroups row to one SecurityRoles row. It depends on the SecurityGroups table created by
 * the IOT7564 migration.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT7564_2 : DbMigration
    {
        public override void Up()
        {
            // Cascade delete on both keys means that deleting a group or a role also deletes its
            // link rows. Nothing prevents the same group-role pair from appearing twice.
            CreateTable(
                "dbo.SecurityRoleGroups",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SecurityGroupId = c.Int(nullable: false),
                        SecurityRoleId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.SecurityGroups", t => t.SecurityGroupId, cascadeDelete: true)
                .ForeignKey("dbo.SecurityRoles", t => t.SecurityRoleId, cascadeDelete: true)
                .Index(t => t.SecurityRoleId)
                .Index(t => t.SecurityGroupId);
            
        }
        
        public override void Down()
        {
            // Reverses Up in the opposite order: first the foreign keys, then the indexes, then
            // the table.
            DropForeignKey("dbo.SecurityRoleGroups", "SecurityRoleId", "dbo.SecurityRoles");
            DropForeignKey("dbo.SecurityRoleGroups", "SecurityGroupId", "dbo.SecurityGroups");
            DropIndex("dbo.SecurityRoleGroups", new[] { "SecurityGroupId" });
            DropIndex("dbo.SecurityRoleGroups", new[] { "SecurityRoleId" });
            DropTable("dbo.SecurityRoleGroups");
        }
    }
}
