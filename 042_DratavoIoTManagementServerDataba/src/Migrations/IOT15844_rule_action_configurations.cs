/*
 * Creates, and on Down drops, a view that lists each rule together with the action configuration
 * ids referenced in its stored JSON.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IOT15844_rule_action_configurations : DbMigration
    {
        public override void Up()
        {
            // Nested OPENJSON calls walk $.actions, each action's inputs, then each input's
            // Configuration.values, giving one int row per value. CROSS APPLY drops rules lacking
            // that path, and DISTINCT collapses repeated ids within a rule.
            Sql(@"
            CREATE VIEW dbo.ViewRuleActionConfigurations AS

            SELECT DISTINCT
	            [R].Id RuleId,
	            ActionConfigurationId
            FROM dbo.Rules [R]
            CROSS APPLY OpenJson([R].RuleJson, '$.actions')
            WITH
            (
	            ActionId nvarchar(max) '$.actionId',
	            Inputs nvarchar(max) '$.inputs' AS JSON
            )
            CROSS APPLY OpenJson(Inputs, '$')
            WITH
            (
	            ConfigValues nvarchar(max) '$.Configuration.values' AS JSON
            )
            CROSS APPLY OpenJson(ConfigValues, '$')
            WITH
            (
	            ActionConfigurationId int '$'
            )
            ");
        }
        
        public override void Down()
        {
            Sql("DROP VIEW dbo.ViewRuleActionConfigurations");
        }
    }
}
