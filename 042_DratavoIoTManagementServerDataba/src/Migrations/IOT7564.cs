/*
 * Moves users and roles from a stored IdentityId to external ids with a source and
 * created/modified timestamps, and adds a groups table and SCIM client settings. The old
 * IdentityId values are first copied into a side table, IDPMigrate, so they survive the columns
 * being dropped. Down removes the added columns and the groups table.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT7564 : DbMigration
    {
        public override void Up()
        {
            // IDPMigrate has no primary key. Each row records a resource kind, a row id and that
            // row's identity id.
            CreateTable(
                "dbo.IDPMigrate",
                c => new
                    {
                        Resource = c.String(nullable: false),
                        Field1 = c.Int(),
                        Field2 = c.Int(),
                    });

            // The insert names no columns, so the selected values 'users'/'roles', id and
            // identityid fill Resource, Field1 and Field2 in that order. Both inserts must run
            // before the IdentityId drops at the end of Up, because afterwards the column they
            // read no longer exists.
            Sql("insert into IDPMigrate select 'users', id, identityid from SecurityUsers");
            Sql("insert into IDPMigrate select 'roles', id, identityid from SecurityRoles");
		
            CreateTable(
                "dbo.SecurityGroups",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false),
                        DisplayName = c.String(),
                        ExternalId = c.String(),
                        Created = c.DateTimeOffset(nullable: false, precision: 7),
                        LastModified = c.DateTimeOffset(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.Id);

            AddColumn("dbo.SecurityUsers", "Source", c => c.String());
            AddColumn("dbo.SecurityUsers", "ExternalId", c => c.String());
            AddColumn("dbo.SecurityUsers", "Created", c => c.DateTimeOffset(nullable: false, precision: 7));
            AddColumn("dbo.SecurityUsers", "LastModified", c => c.DateTimeOffset(nullable: false, precision: 7));
            AddColumn("dbo.IdentitySettings", "ScimClientId", c => c.String());
            AddColumn("dbo.IdentitySettings", "ScimClientSecret", c => c.String());
            AddColumn("dbo.SecurityRoles", "ExternalId", c => c.String());
            AddColumn("dbo.SecurityRoles", "Created", c => c.DateTimeOffset(nullable: false, precision: 7));
            AddColumn("dbo.SecurityRoles", "LastModified", c => c.DateTimeOffset(nullable: false, precision: 7));
            // After these drops, the copies in IDPMigrate are the only place that still holds the
            // identity ids.
            DropColumn("dbo.SecurityUsers", "IdentityId");
            DropColumn("dbo.SecurityRoles", "IdentityId");
        }
        
        public override void Down()
        {
            // IdentityId is re-added as a nullable int, so adding it succeeds on tables that
            // already contain rows.
            AddColumn("dbo.SecurityRoles", "IdentityId", c => c.Int());
            AddColumn("dbo.SecurityUsers", "IdentityId", c => c.Int());
            DropColumn("dbo.SecurityRoles", "LastModified");
            DropColumn("dbo.SecurityRoles", "Created");
            DropColumn("dbo.SecurityRoles", "ExternalId");
            DropColumn("dbo.IdentitySettings", "ScimClientSecret");
            DropColumn("dbo.IdentitySettings", "ScimClientId");
            DropColumn("dbo.SecurityUsers", "LastModified");
            DropColumn("dbo.SecurityUsers", "Created");
            DropColumn("dbo.SecurityUsers", "ExternalId");
            DropColumn("dbo.SecurityUsers", "Source");
            DropTable("dbo.SecurityGroups");
        }
    }
}
