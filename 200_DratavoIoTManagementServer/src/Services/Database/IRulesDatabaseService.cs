/*
 * Declares the data-access contract for rules. It covers creating, changing, renaming and deleting
 * rules, looking them up, and keeping per-rule state: the last transition evaluation result, the
 * last registry service fetch time and device update records. Every member takes an
 * ApplicationDbContext from the caller, so the context's lifetime is managed outside this service.
 */
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public interface IRulesDatabaseService
    {
        void DeleteRules(ApplicationDbContext context, IEnumerable<int> ruleIds);

        Rule CreateRule(ApplicationDbContext context, string ruleName, string description, string ruleJson, RuleType type, int createdBy, bool isActive);

        (Rule previousRule, Rule updatedRule) UpdateRule(ApplicationDbContext context, int ruleId, string ruleName, string description, string ruleJson, RuleType type, int createdBy);

        (Rule previousRule, Rule updatedRule) RenameRule(ApplicationDbContext context, int ruleId, string ruleName, string description, string ruleJson);

        Rule FindById(ApplicationDbContext context, int ruleId);

        /// <summary>
        /// ruleTypes is optional and defaults to null when callers leave it out.
        /// </summary>
        IEnumerable<Rule> FindByIds(ApplicationDbContext context, IEnumerable<int> ruleIds, RuleType[] ruleTypes = null);

        IEnumerable<Rule> QueryByName(ApplicationDbContext context, string ruleName);

        void UpdateRuleLastTransitionEvalResult(ApplicationDbContext context, int ruleId, bool wasTransitionLastEvalTrue);

        IEnumerable<Rule> GetAllRules(ApplicationDbContext context);

        /// <summary>
        /// The return type is a nullable offset, so a rule can have no recorded fetch time.
        /// </summary>
        DateTimeOffset? GetLastRegistryServiceFetchByRuleId(ApplicationDbContext context, int ruleId);

        void SetLastRegistryServiceFetchByRuleId(ApplicationDbContext context, int ruleId, DateTimeOffset dateTimeOffset);

        /// <summary>
        /// lastFired is optional and defaults to null.
        /// </summary>
        void UpdateRuleUpdates(ApplicationDbContext context, int ruleId, IEnumerable<int> deviceIds, DateTimeOffset? lastFired = null);

        /// <summary>
        /// Runs asynchronously and narrows the rules by rule types, a search filter and the user's
        /// roles query.
        /// </summary>
        Task<List<Rule>> GetAllRulesFilteredAsync(ApplicationDbContext context, RuleType[] ruleTypes, FilterExBoolBase searchFilter, UserAllRolesQuery tUserRoles);

        Task<Dictionary<int, string>> GetRuleDependenciesForCertTemplatesAsync(ApplicationDbContext context, IEnumerable<int> certTemplateIds);
    }
}
