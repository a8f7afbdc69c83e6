using System.Collections.Generic;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <summary>
/// Stores chat-message templates tied to a channel and, optionally, to a rule. A template may be
/// created before its rule exists, with a null rule id. UpdateTemplateRuleId then binds it once the
/// rule has an id, so creating a rule is a two-step sequence: add the template first, bind it after
/// the rule is saved. DeleteByRuleIds removes only templates that carry one of the given rule ids.
/// Templates still holding a null rule id are not reached by it.
/// </summary>
public interface ISlackMessageTemplateDatabaseService
{
    /// <summary>
    /// Get a template from of type using its template id
    /// </summary>
    /// <param name="context">Db context</param>
    /// <param name="id">Template ID to look for</param>
    /// <returns><see cref="SlackMessageTemplate"/></returns>
    SlackMessageTemplate? GetById(ApplicationDbContext context, int id);

    /// <summary>
    /// Create a template for the from with its id
    /// </summary>
    /// <param name="context">Db context</param>
    /// <param name="channel">Channel ID</param>
    /// <param name="message">raw default template of message</param>
    /// <param name="ruleId">Rule ID, can be null if the template is for use in creation of a rule</param>
    SlackMessageTemplate? AddTemplate(ApplicationDbContext context, string channel, string message, int? ruleId);

    /// <summary>
    /// Update an existing template with a Rule ID
    /// </summary>
    /// <param name="context">Db context</param>
    /// <param name="template">The template to update</param>
    /// <param name="ruleId">The rule ID to update the templates with</param>
    void UpdateTemplateRuleId(ApplicationDbContext context, SlackMessageTemplate template, int ruleId);

    /// <summary>
    /// Deletes all the templates mapped to a rule using their ids.
    /// </summary>
    /// <param name="context">Db context</param>
    /// <param name="ruleIds">List of rule IDs to remove templates</param>
    void DeleteByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds);
}
