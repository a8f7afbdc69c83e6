using System.Collections.Generic;

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// A service that provides access to slack message templates in the MSC database.
/// </summary>
public interface ISlackMessageTemplateDatabaseService
{
    /// <summary>
    /// Gets the message template with the specified ID
    /// </summary>
    /// <param name="context">Database context with active transaction object.</param>
    /// <returns>The message template, or null if no template with the specified ID exists</returns>
    SlackMessageTemplate GetById(ApplicationDbContext context, int id);

    /// <summary>
    /// Adds a new message template to the database
    /// </summary>
    /// <param name="context">Database context with active transaction object.</param>
    /// <returns>The created template</returns>
    SlackMessageTemplate AddTemplate(ApplicationDbContext context, string channel, string message, int? ruleId);

    /// <summary>
    /// Modifies the <see cref="SlackMessageTemplate.RuleId"/> of the specified message template to the specified value
    /// </summary>
    /// <param name="context">Database context with active transaction object.</param>
    /// <param name="template">The message template to modify</param>
    /// <param name="ruleId">The new rule id</param>
    void UpdateTemplateRuleId(ApplicationDbContext context, SlackMessageTemplate template, int ruleId);

    /// <summary>
    /// Deletes the specified message templates from the database
    /// </summary>
    /// <param name="context">Database context with active transaction object.</param>
    /// <param name="ruleIds">The ids of all targeted message templates</param>
    void DeleteByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds);
}
