/*
 * Stores and reads rules and their registry fetch times through Entity Framework Core. One Dapper
 * query returns a reduced rule projection, and filtered listing is handed to
 * RulesDataQueryBuilder. The two update methods snapshot the rule before changing it and return
 * both the changed entity and the snapshot, so callers can compare old and new values. Some reads
 * return queries rather than lists; these run only when enumerated, so the context must stay alive
 * until then. CreateRule, the update methods and the fetch-time setter commit with SaveChanges on
 * the passed context.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Views;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.WebEntities;
using System;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    public class RulesDatabaseService : IRulesDatabaseService
    {
        public void DeleteRules(ApplicationDbContext context, IEnumerable<int> ruleIds)
        {
            context.DeleteWhere<Rule>(rule => ruleIds.Contains(rule.Id));
        }

        /// <summary>
        /// CreationDate is set to the current UTC time here, not taken from the caller.
        /// </summary>
        public Rule CreateRule(ApplicationDbContext context, string ruleName, string description, string ruleJson, RuleType type, int createdBy, bool isActive)
        {
            var rule = new Rule
            {
                Name = ruleName,
                Description = description,
                RuleType = type,
                RuleJson = ruleJson,
                CreatedBy = createdBy,
                CreationDate = DateTimeOffset.UtcNow,
                IsActive = isActive
            };

            Rule created = context.Rules.Add(rule).Entity;

            context.SaveChanges();

            return created;
        }

        public (Rule updatedRule, Rule oldRule) UpdateRule(ApplicationDbContext context, int ruleId, string ruleName, string description, string ruleJson, RuleType type, int createdBy)
        {
            Rule existing = context.Rules.Find(ruleId);
            // The snapshot is taken before any field changes. Clone returns null for a missing
            // rule, so an unknown ruleId gives (null, null) and nothing is saved.
            Rule oldRule = Clone(existing);

            if (existing != null)
            {
                existing.Name = ruleName;
                existing.Description = description;
                existing.RuleJson = ruleJson;
                existing.RuleType = type;
                existing.CreatedBy = createdBy;
                // A full update treats the rule as new. The creation time is reset, the last-fired
                // and evaluation state are cleared, and the rule is made active whatever its
                // earlier state.
                existing.CreationDate = DateTimeOffset.UtcNow;
                existing.LastFired = null;
                existing.LastTransitionEval = null;
                existing.LastEvaluationPassedDeviceIds = null;
                existing.IsActive = true;
                context.SaveChanges();
            }

            return (existing, oldRule);
        }

        /// <summary>
        /// Only the name, description and JSON change; timestamps, evaluation state and IsActive
        /// keep their values.
        /// </summary>
        public (Rule updatedRule, Rule oldRule) UpdateNameDescriptionJson(ApplicationDbContext context, int ruleId, string ruleName, string description, string ruleJson)
        {
            Rule existing = context.Rules.Find(ruleId);
            Rule oldRule = Clone(existing);

            if (existing != null)
            {
                existing.Name = ruleName;
                existing.Description = description;
                existing.RuleJson = ruleJson;
                context.SaveChanges();
            }

            return (existing, oldRule);
        }

        public Rule FindById(ApplicationDbContext context, int ruleId)
        {
            return context.Rules.Find(ruleId);
        }

        public IEnumerable<Rule> FindByIds(ApplicationDbContext context, IEnumerable<int> ruleIds, RuleType[] ruleTypes = null)
        {
            // A null ruleTypes leaves the type filter off, as in FindLightByIdsAsync.
            var ids = ruleIds.ToArray();
            // The query is deferred and runs only when the result is enumerated, so the context
            // must still be alive then.
            return context.Rules.Where(x => ids.Contains(x.Id) && (ruleTypes == null || ruleTypes.Contains(x.RuleType)));
        }

        public IEnumerable<Rule> GetAllRules(ApplicationDbContext context)
        {
            // This returns the DbSet itself, so each enumeration queries the database again.
            return context.Rules;
        }

        public async Task<List<RuleLightDto>> FindLightByIdsAsync(ApplicationDbContext context, IEnumerable<int> ruleIds, RuleType[] ruleTypes = null)
        {
            // Only summary columns are read, not the rule JSON. IsEnabled in the result is true
            // only when the row is both active and enabled, so an inactive rule reads as disabled.
            const string sqlLight = @"SELECT
						: Id = R.Id,
						: Name = R.Name,
						: Description = R.Description,
						: RuleType = R.RuleType,
						: CreationDate = R.CreationDate,
						: LastFired = R.LastFired,
						: LastTransitionEval = R.LastTransitionEval,
						: IsActive = R.IsActive,
						: IsEnabled = CAST (CASE WHEN R.IsActive = 1 AND R.IsEnabled = 1 THEN 1 ELSE 0 END AS BIT)
						FROM
					dbo.Rule R
						WHERE R.Id IN :RuleIds AND (:RuleTypes IS NULL OR R.RuleType IN :RuleTypes)";

            // Rule types are passed as int values. A null ruleTypes array becomes a null
            // parameter, which the IS NULL check turns into no type filter.
            return (await context.GetConnection().QueryAsync<RuleLightDto>(sqlLight, new { RuleIds = ruleIds.ToArray(), RuleTypes = ruleTypes?.Select(x => (int)x).ToArray() })).ToList();
        }

        /// <summary>
        /// This is an upsert on the fetch row for the rule: it updates the first match, or adds a
        /// new row when the rule has none.
        /// </summary>
        public void SetLastRegistryServiceFetchByRuleId(ApplicationDbContext context, int ruleId, DateTimeOffset dateTimeOffset)
        {
            var registryServiceFetches = context.RegistryServiceFetches.Where(r => r.RuleId == ruleId).FirstOrDefault();

            if (registryServiceFetches != null)
            {
                registryServiceFetches.LastNetworkInfoFetch = dateTimeOffset;
            }
            else
            {
                registryServiceFetches = new RegistryServiceFetches();
                registryServiceFetches.RuleId = ruleId;
                registryServiceFetches.LastNetworkInfoFetch = dateTimeOffset;

                context.RegistryServiceFetches.Add(registryServiceFetches);
            }

            context.SaveChanges();
        }

        public DateTimeOffset? GetLastRegistryServiceFetchByRuleId(ApplicationDbContext context, int ruleId)
        {
            var registryServiceFetches = context.RegistryServiceFetches.Where(r => r.RuleId == ruleId).FirstOrDefault();

            // The result is null both when no fetch row exists and when the row has no time
            // stored.
            return registryServiceFetches?.LastNetworkInfoFetch != null ? registryServiceFetches?.LastNetworkInfoFetch : null;
        }

        public async Task<List<Rule>> GetAllRulesFilteredAsync(ApplicationDbContext context, RuleType[] ruleTypes, FilterExBoolBase searchFilter
            , UserAllRolesQuery tUserRoles)
        {
            // This delegates entirely to RulesDataQueryBuilder; the service adds no filtering of
            // its own.
            return await RulesDataQueryBuilder.GetAllRulesFilteredAsync(context, ruleTypes, searchFilter, tUserRoles);
        }

        public async Task<Dictionary<int, string>> GetRuleDependenciesForCertTemplatesAsync(ApplicationDbContext context, IEnumerable<int> certTemplateIds)
        {
            // Rows are made distinct first, so a rule that depends on several of the given
            // templates appears once.
            return await context.ViewRuleCertTemplates.Where(x => certTemplateIds.Contains(x.CertTemplateId)).Select(x => new { x.RuleId, x.RuleName }).Distinct().ToDictionaryAsync(x => x.RuleId, x => x.RuleName);
        }

        /// <summary>
        /// Builds a new, untracked Rule holding the values listed below, so later changes to the
        /// tracked entity do not alter the snapshot.
        /// </summary>
        private static Rule Clone(Rule rule) => rule == null ? null : new Rule
        {
            Id = rule.Id,
            Name = rule.Name,
            Description = rule.Description,
            RuleJson = rule.RuleJson,
            RuleType = rule.RuleType,
            CreationDate = rule.CreationDate,
            LastFired = rule.LastFired,
            LastTransitionEval = rule.LastTransitionEval,
            LastEvaluationPassedDeviceIds = rule.LastEvaluationPassedDeviceIds,
            CreatedBy = rule.CreatedBy,
            IsActive = rule.IsActive,
            TransitionStateJson = rule.TransitionStateJson,
        };
    }
}
