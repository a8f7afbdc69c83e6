/*
 * View row pairing a rule id with one file token.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Views
{
    public class ViewRuleFileToken
    {
        public int RuleId { get; set; }
        public string FileToken { get; set; }
    }
}
