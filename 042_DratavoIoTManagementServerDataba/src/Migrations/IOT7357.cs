/*
 * Makes RuleHistories.DeviceNamesString nullable on upgrade and required again on downgrade.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IOT7357 : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.RuleHistories", "DeviceNamesString", c => c.String());
        }
        
        public override void Down()
        {
            // This revert fails if any row already holds a null in the column.
            AlterColumn("dbo.RuleHistories", "DeviceNamesString", c => c.String(nullable: false));
        }
    }
}
