/*
 * View row pairing a rule id with an action configuration id.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Views
{
    public class ViewRuleActionConfiguration
    {
        public int RuleId { get; set; }
        public int ActionConfigurationId { get; set; }
    }
}
