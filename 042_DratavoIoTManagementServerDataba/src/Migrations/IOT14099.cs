/*
 * Drops the UserDeviceDisplayProperties table, which links to SecurityUsers through UserId. Down
 * recreates its columns, index and cascading foreign key, but not the rows the table held.
 */
using System.Data.Entity.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    public partial class IOT14099 : DbMigration {
        public override void Up() {
            // The foreign key and the index on UserId must be removed before DropTable, so that
            // the table has nothing attached when it is dropped.
            DropForeignKey("dbo.UserDeviceDisplayProperties", "UserId", "dbo.SecurityUsers");
            DropIndex("dbo.UserDeviceDisplayProperties", new[] { "UserId" });
            DropTable("dbo.UserDeviceDisplayProperties");
        }
        public override void Down() {
            // Builds things in the reverse order of Up: first the table, then the index, then the
            // foreign key that needs both.
            CreateTable(
                "dbo.UserDeviceDisplayProperties",
                c => new {
                    Id = c.Int(nullable: false, identity: true),
                    UserId = c.String(nullable: false, maxLength: 255),
                    IsWebUiIdentifier = c.Boolean(nullable: false),
                })
                .PrimaryKey(t => t.Id);
            
            CreateIndex("dbo.UserDeviceDisplayProperties", "UserId");
            AddForeignKey("dbo.UserDeviceDisplayProperties", "UserId", "dbo.SecurityUsers", "Id", cascadeDelete: true);
        }
    }
}
