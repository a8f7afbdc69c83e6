/*
 * Pairs a rule id with an action configuration id and has no Id of its own.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Views
{
    public class ViewRuleActionConfiguration
    {

        public int RuleId
        {
            get; set;
        }

        public int ActionConfigurationId
        {
            get; set;
        }

    }

}
