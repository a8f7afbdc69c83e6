/*
 * Looks up which rules and action configurations reference any of the given file tokens. Each
 * entity kind is found by joining its file-token view to its table, and is reduced to distinct
 * rows tagged with a kind string. The two queries are concatenated to fetch a page of at most take
 * rows, then run again to count every match. The page is split back into per-kind id-to-name
 * dictionaries by that tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services;

public class MsFileStoreService : IMsFileStoreService
{
    public async Task<EntityDependencyView> GetFileTokenDependencies(
        ApplicationDbContext dbContext,
        IReadOnlyList<string> fileTokens,
        int take)
    {

        // An empty token list is rejected rather than returning an empty view.
        if (fileTokens == null || fileTokens.Count == 0)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidParameter, nameof(fileTokens));
        }

        if (take < 1)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidTakeParameter, nameof(take));
        }

        var rulesQuery = dbContext.ViewRuleFileTokens
            .Join(
                dbContext.Rules,
                ruleFileToken => ruleFileToken.RuleId,
                rule => rule.Id,
                (ruleFileToken, rule) => new { ruleFileToken, rule })
            .Where(x => fileTokens.Contains(x.ruleFileToken.FileToken))
            .Select(x => new
            {
                EntityType = "rule",
                EntityId = x.rule.Id,
                EntityName = x.rule.Name
            })
            .Distinct();


        var actionConfigsQuery = dbContext.ViewActionConfigurationFileTokens
            .Join(
                dbContext.ActionConfiguration,
                actionConfigurationFileToken => actionConfigurationFileToken.ActionConfigurationId,
                actionConfiguration => actionConfiguration.Id,
                (actionConfigurationFileToken, actionConfiguration) => new { actionConfigurationFileToken, actionConfiguration })
            .Where(x => fileTokens.Contains(x.actionConfigurationFileToken.FileToken))
            .Select(x => new
            {
                EntityType = "ac",
                EntityId = x.actionConfiguration.Id,
                EntityName = x.actionConfiguration.Name
            })
            .Distinct();

        // For example, with take 5, three matching rules and four action configurations return at
        // most five rows in total.
        var results = await rulesQuery.Concat(actionConfigsQuery)
                .Take(take)
                .ToListAsync();

        // This second query counts all seven matches from that example, so TotalEntities can
        // exceed the number of dictionary entries.
        var totalEntities = await rulesQuery.Concat(actionConfigsQuery).CountAsync();

        return new EntityDependencyView
        {
            RuleIdNameDictionary = results.Where(x => x.EntityType == "rule").ToDictionary(x => x.EntityId, x => x.EntityName),
            ActionConfigIdNameDictionary = results.Where(x => x.EntityType == "ac").ToDictionary(x => x.EntityId, x => x.EntityName),
            TotalEntities = totalEntities
        };

    }

}
