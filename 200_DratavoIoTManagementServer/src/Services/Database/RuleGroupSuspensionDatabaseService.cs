/*
 * Mirrors the per-device suspension store for device groups: a row linking a rule to a group marks
 * the rule suspended for that group itself. Whether the suspension reaches subgroups or member
 * devices is decided by callers, not here. Suspending is idempotent and needs both ids to exist,
 * activating deletes all matching rows, and the DeleteAll methods clear rows by rule or by group.
 * Every write saves the context at once.
 */
using System.Linq;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public class RuleGroupSuspensionDatabaseService : IRuleGroupSuspensionDatabaseService
    {
        public void DeleteAllRuleSuspensions(ApplicationDbContext context, int ruleId)
        {
            context.DeleteWhere<RuleGroupSuspension>(x => x.RuleId == ruleId);
            context.SaveChanges();
        }

        public void DeleteAllGroupSuspensions(ApplicationDbContext context, int groupId)
        {
            context.DeleteWhere<RuleGroupSuspension>(x => x.DeviceGroupId == groupId);
            context.SaveChanges();
        }

        public void SuspendRule(ApplicationDbContext context, int ruleId, int groupId)
        {
            // The matching rows are loaded into a list only to be counted; a count of zero is what
            // allows a new row to be added.
            var suspensions = (from c in context.RuleGroupSuspensions where c.RuleId == ruleId && c.DeviceGroupId == groupId select c).ToList();
            DeviceGroup group = context.DeviceGroups.Find(groupId);
            Rule rule = context.Rules.Find(ruleId);

            if(suspensions.Count == 0 && group != null && rule != null)
            {
                var suspension = new RuleGroupSuspension()
                {
                    Rule = rule,
                    DeviceGroup = group
                };

                context.RuleGroupSuspensions.Add(suspension);
            }

            context.SaveChanges();
        }

        public void ActivateRule(ApplicationDbContext context, int ruleId, int groupId)
        {
            var suspensions = (from c in context.RuleGroupSuspensions where c.RuleId == ruleId && c.DeviceGroupId == groupId select c).ToList();

            if (suspensions.Count > 0)
            {
                suspensions.ForEach(c => context.RuleGroupSuspensions.Remove(c));
            }

            // This is called even when no rows matched, so other pending changes on the context
            // are still saved.
            context.SaveChanges();
        }

        public bool IsRuleSuspended(ApplicationDbContext context, int ruleId, int groupId)
        {
            return (from c in context.RuleGroupSuspensions where c.RuleId == ruleId && c.DeviceGroupId == groupId select c).ToList().Count > 0;
        }
    }
}
