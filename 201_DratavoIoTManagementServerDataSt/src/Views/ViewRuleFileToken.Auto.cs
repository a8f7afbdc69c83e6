/*
 * Pairs a rule id with a file token string, one pair per instance.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Views
{
    public class ViewRuleFileToken
    {

        public int RuleId
        {
            get; set;
        }

        public string FileToken
        {
            get; set;
        }

    }

}
