/*
 * Pairs a rule id and rule name with a CertTemplateId; it has no Id of its own.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Views
{
    public class ViewRuleCertTemplate
    {

        public int RuleId
        {
            get; set;
        }

        public string RuleName
        {
            get; set;
        }

        public int CertTemplateId
        {
            get; set;
        }

    }

}
