/*
 * View row pairing a rule, by id and name, with a cert template id.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Views
{
    public class ViewRuleCertTemplate
    {
        public int RuleId { get; set; }
        public string RuleName { get; set; }
        public int CertTemplateId { get; set; }
    }
}
