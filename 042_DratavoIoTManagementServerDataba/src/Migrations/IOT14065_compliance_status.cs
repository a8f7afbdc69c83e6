/*
 * Adds a non-nullable integer ComplianceStatus column to dbo.Devices; Down drops the same column,
 * so any values stored in it are lost on rollback.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT14065_compliance_status : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Devices", "ComplianceStatus", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Devices", "ComplianceStatus");
        }
    }
}
