/*
 * Keeps rule-wide suspensions as RuleSuspension rows matched by RuleId. Suspending adds a row,
 * checking looks for any matching row, and deleting removes rows through DeleteWhere before
 * saving.
 */
using System.Linq;

using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public class RuleSuspensionDatabaseService : IRuleSuspensionDatabaseService
    {
        public void DeleteRuleSuspension(ApplicationDbContext context, int ruleId)
        {
            context.DeleteWhere<RuleSuspension>(x => x.RuleId == ruleId);
            context.SaveChanges();
        }

        public void SuspendRule(ApplicationDbContext context, int ruleId)
        {
            var ruleSuspensions = context.RuleSuspensions.Where(c => c.RuleId == ruleId).ToList();
            var rule = context.Rules.Find(ruleId);
            // A row is added only when this rule has none and its id resolves to a rule, so
            // repeated calls add no duplicate and an unknown id adds nothing.
            if (ruleSuspensions.Count == 0 && rule != null)
            {
                // Setting the Rule navigation property lets Entity Framework fill in RuleId on
                // save.
                var suspension = new RuleSuspension { Rule = rule };
                context.RuleSuspensions.Add(suspension);
            }

            // This runs even when nothing was added, so it also writes any other pending changes
            // on the caller's context.
            context.SaveChanges();
        }

        public bool IsRuleSuspended(ApplicationDbContext context, int ruleId)
        {
            return context.RuleSuspensions.Any(c => c.RuleId == ruleId);
        }
    }
}
