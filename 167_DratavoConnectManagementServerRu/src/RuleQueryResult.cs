/*
 * A single rule found by a query: its id, whether it is active, and optional inherited type and
 * group ids. The constructor does not set isAllowed, so it stays null until assigned.
 */
namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    public class RuleQueryResult
    {
        public int ruleId;
        public int? inheritedTypeId;
        public int? inheritedGroupId;
        public bool? isAllowed;
        public bool isActive;

        public RuleQueryResult(int ruleId, int? inheritedTypeId, int? inheritedGroupId, bool isActive)
        {
            this.ruleId = ruleId;
            this.inheritedGroupId = inheritedGroupId;
            this.inheritedTypeId = inheritedTypeId;
            this.isActive = isActive;
        }
    }
}
