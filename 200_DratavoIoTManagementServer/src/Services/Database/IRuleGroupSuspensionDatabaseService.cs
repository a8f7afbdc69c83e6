/*
 * Declares per-group rule suspension records keyed by a rule id paired with a group id, with bulk
 * removal for either side of the pair.
 */
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public interface IRuleGroupSuspensionDatabaseService
    {
        /// <summary>
        /// SuspendRule, ActivateRule and IsRuleSuspended all take the same rule and group pair.
        /// </summary>
        void SuspendRule(ApplicationDbContext context, int ruleId, int groupId);
        void ActivateRule(ApplicationDbContext context, int ruleId, int groupId);
        bool IsRuleSuspended(ApplicationDbContext context, int ruleId, int groupId);
        void DeleteAllRuleSuspensions(ApplicationDbContext context, int ruleId);
        void DeleteAllGroupSuspensions(ApplicationDbContext context, int groupId);
    }
}
