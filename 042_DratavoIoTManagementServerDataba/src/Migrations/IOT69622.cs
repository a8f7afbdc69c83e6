/*
 * Adds a non-nullable integer RuleId column to dbo.DataFromDevice on upgrade and drops it, along
 * with its values, on downgrade.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT69622 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.DataFromDevice", "RuleId", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.DataFromDevice", "RuleId");
        }
    }
}
