/*
 * Declares storage for rules. It creates, updates, deletes and looks up rules by id or id set. It
 * also tracks a last registry-service fetch time for each rule, filters rules by type, a search
 * filter and user roles, and reports rules that depend on certificate templates. All members take
 * the caller's ApplicationDbContext.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public interface IRulesDatabaseService
{
    void DeleteRules(ApplicationDbContext context, IEnumerable<int> ruleIds);
    /// <summary>
    /// Only creation takes an isActive flag; neither update method below takes one.
    /// </summary>
    Rule CreateRule(ApplicationDbContext context, string ruleName, string description, string ruleJson, RuleType type, int createdBy, bool isActive);
    (Rule updatedRule, Rule oldRule) UpdateRule(ApplicationDbContext context, int ruleId, string ruleName, string description, string ruleJson, RuleType type, int createdBy);
    (Rule updatedRule, Rule oldRule) UpdateNameDescriptionJson(ApplicationDbContext context, int ruleId, string ruleName, string description, string ruleJson);
    Rule FindById(ApplicationDbContext context, int ruleId);

    /// <summary>
    /// ruleTypes defaults to null, the same optional type parameter that FindLightByIdsAsync uses.
    /// </summary>
    IEnumerable<Rule> FindByIds(ApplicationDbContext context,
        IEnumerable<int> ruleIds,
        RuleType[] ruleTypes = null);
    IEnumerable<Rule> GetAllRules(ApplicationDbContext context);
    /// <summary>
    /// Returns null when no fetch time is available. SetLastRegistryServiceFetchByRuleId below
    /// writes the value that this reads.
    /// </summary>
    DateTimeOffset? GetLastRegistryServiceFetchByRuleId(ApplicationDbContext context, int ruleId);
    void SetLastRegistryServiceFetchByRuleId(ApplicationDbContext context, int ruleId, DateTimeOffset dateTimeOffset);

    /// <summary>
    /// Unlike the other lookups, this one combines a rule-type array, a FilterExBoolBase search
    /// filter and a UserAllRolesQuery.
    /// </summary>
    Task<List<Rule>> GetAllRulesFilteredAsync(ApplicationDbContext context, RuleType[] ruleTypes, FilterExBoolBase searchFilter, QueryBuilders.UserAllRolesQuery tUserRoles);
    /// <summary>
    /// Returns a map from int keys to strings for the given certificate template ids.
    /// </summary>
    Task<Dictionary<int, string>> GetRuleDependenciesForCertTemplatesAsync(ApplicationDbContext context, IEnumerable<int> certTemplateIds);

    /// <summary>
    /// Returns lightweight rule data (RuleId, RuleName, RuleType) for the given rule IDs, optionally filtered by type.
    /// </summary>
    Task<List<RuleLightDto>> FindLightByIdsAsync(ApplicationDbContext context, IEnumerable<int> ruleIds, RuleType[] ruleTypes = null);
}
