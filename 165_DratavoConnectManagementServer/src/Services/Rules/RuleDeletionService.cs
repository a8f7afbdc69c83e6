/*
 * Deletes rules and the records that hang off them, all through the ApplicationDbContext the
 * caller passes in. DeleteRulesAsync removes the email, SMS and Slack templates for the given rule
 * ids. It then loads the rules, clears scheduled jobs and the auto-enrollment schedule of each
 * enrollment rule, deletes the rules and writes an audit entry. It returns the ids of the
 * compliance rules it loaded. The device, device-group and device-type entry points each build a
 * RuleQuery, resolve it through RulesService2, and pass the matching rule ids on to
 * DeleteRulesAsync.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using RuleQuery = Dratavo.Connect.ManagementServer.Rules.Engine2.RuleQuery;

namespace Dratavo.Connect.ManagementServer.Services.Rules
{
    public class RuleDeletionService:IRuleDeletionService
    {
        /// <summary>
        /// The logger is tagged with the declaring class, found through reflection on the running
        /// static initializer.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each injected service is stored unchanged in a get-only property, and every method of
        /// the class uses these.
        /// </summary>
        public RuleDeletionService(IRulesDatabaseService rulesDatabaseService, IEmailTemplateDatabaseService emailTemplateDatabaseService, ISMSTemplateDatabaseService smsTemplateDatabaseService, IAutoEnrollmentScheduleDatabaseService autoEnrollmentScheduleDatabaseService, IAutoEnrollmentJobsSchedulerService autoEnrollmentJobsSchedulerService, IRulesService2 rulesService2, ISlackMessageTemplateDatabaseService slackMessageTemplateDatabaseService, IAuditLoggingService auditLoggingService)
        {
            RulesDatabaseService = rulesDatabaseService;
            EmailTemplateDatabaseService = emailTemplateDatabaseService;
            SMSTemplateDatabaseService = smsTemplateDatabaseService;
            AutoEnrollmentScheduleDatabaseService = autoEnrollmentScheduleDatabaseService;
            AutoEnrollmentJobsSchedulerService = autoEnrollmentJobsSchedulerService;
            RulesService2 = rulesService2;
            SlackMessageTemplateDatabaseService = slackMessageTemplateDatabaseService;
            AuditLoggingService = auditLoggingService;
        }

        private IRulesDatabaseService RulesDatabaseService { get; }
        private IEmailTemplateDatabaseService EmailTemplateDatabaseService { get; }
        private ISMSTemplateDatabaseService SMSTemplateDatabaseService { get; }
        private IAutoEnrollmentScheduleDatabaseService AutoEnrollmentScheduleDatabaseService { get; }
        private IAutoEnrollmentJobsSchedulerService AutoEnrollmentJobsSchedulerService { get; }
        private IRulesService2 RulesService2 { get; }
        private ISlackMessageTemplateDatabaseService SlackMessageTemplateDatabaseService { get; }
        private IAuditLoggingService AuditLoggingService { get; }

        /// <summary>
        /// ruleIds is enumerated five times (three template deletions, the lookup, the rule
        /// deletion), so a lazily computed sequence would be evaluated once per use; the callers in
        /// this class pass arrays.
        /// </summary>
        public async Task<IEnumerable<int>> DeleteRulesAsync(ApplicationDbContext context, IEnumerable<int> ruleIds)
        {
            EmailTemplateDatabaseService.DeleteByRuleIds(context, ruleIds);
            SMSTemplateDatabaseService.DeleteByRuleIds(context, ruleIds);
            SlackMessageTemplateDatabaseService.DeleteByRuleIds(context, ruleIds);

            // Materializing the rules here gives the loop, the compliance filter and the audit
            // call one snapshot taken before anything is deleted.
            var rules = RulesDatabaseService.FindByIds(context, ruleIds).ToList();
            foreach (var rule in rules)
            {
                // Only enumeration rules own scheduled jobs and a schedule; each rule's jobs are
                // awaited to completion before its schedule is removed, one rule at a time.
                if (rule.RuleType == RuleType.Enrollment)
                {
                    await AutoEnrollmentJobsSchedulerService.DeleteScheduledJobsAsync(context, rule.Id).ConfigureAwait(false);
                    AutoEnrollmentScheduleDatabaseService.DeleteAutoEnrollmentSchedule(context, rule.Id);
                }
            }

            // Deferred LINQ over the in-memory list, so it still yields ids when the caller
            // enumerates it after the rows are gone; e.g. loaded rules 4 (Compliance) and 9
            // (Enrollment) give {4}.
            var ruleIdsToDelete = rules.Where(rule => rule.RuleType == RuleType.Compliance).Select(rule => rule.Id);

            // Deletion uses the ids as passed in, not only those FindByIds returned.
            RulesDatabaseService.DeleteRules(context, ruleIds);

            // The audit entry gets the rule objects loaded before deletion.
            AuditLoggingService.RulesDeleted(rules);

            return ruleIdsToDelete;
        }

        /// <summary>
        /// Logs only when the query matched something, but DeleteRulesAsync is still called with an
        /// empty id array when nothing matched; its returned compliance ids are discarded.
        /// </summary>
        public async Task DeleteDeviceRulesAsync(ApplicationDbContext context, params int[] deviceIds)
        {
            RuleQuery ruleQuery = new();
            ruleQuery.AddDeviceIds(deviceIds);
            var rules = await RulesService2.QueryRules(context, null, ruleQuery, null);
            if (rules.Count > 0)
                Log.Information<int, string, string>("deleting {RulesCount} rules associated with devices. Rule Ids: {ToCommaSeparated}; Device Ids: {S}", rules.Count, rules.ToCommaSeparated(), deviceIds.ToCommaSeparated());
            var ruleIds = rules.Select(rule => rule.Id ).ToArray();
            await DeleteRulesAsync(context, ruleIds).ConfigureAwait(false);
        }

        /// <summary>
        /// Same flow as DeleteDeviceRulesAsync, scoped to one group id and without the log line.
        /// </summary>
        public async Task DeleteDeviceGroupRulesAsync(ApplicationDbContext context, int groupId)
        {
            RuleQuery ruleQuery = new();
            ruleQuery.AddGroupId(groupId);
            var ruleIds = (await RulesService2.QueryRules(context, null, ruleQuery, null)).Select(rule => rule.Id).ToArray();
            await DeleteRulesAsync(context, ruleIds).ConfigureAwait(false);
        }

        public async Task DeleteDeviceTypeRulesAsync(ApplicationDbContext context, int deviceTypeId)
        {
            RuleQuery ruleQuery = new();
            ruleQuery.AddTypeIds(deviceTypeId);
            // The hierarchy flag is cleared before the query runs; the device and group entry
            // points leave RuleQuery's default for it.
            ruleQuery.searchUpTypeHierarchy = false;
            var ruleIds = (await RulesService2.QueryRules(context, null, ruleQuery, null)).Select(rule => rule.Id).ToArray();
            await DeleteRulesAsync(context, ruleIds).ConfigureAwait(false);
        }
    }
}
