/*
 * Adds a nullable ComplianceStatus integer to dbo.DeviceStatusFlagHistories and makes Status
 * nullable, so history rows may leave either value empty.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT14331 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.DeviceStatusFlagHistories", "ComplianceStatus", c => c.Int());
            AlterColumn("dbo.DeviceStatusFlagHistories", "Status", c => c.Int());
        }
        
        public override void Down()
        {
            // Restoring NOT NULL on Status fails if any history row holds a null Status after Up.
            AlterColumn("dbo.DeviceStatusFlagHistories", "Status", c => c.Int(nullable: false));
            DropColumn("dbo.DeviceStatusFlagHistories", "ComplianceStatus");
        }
    }
}
