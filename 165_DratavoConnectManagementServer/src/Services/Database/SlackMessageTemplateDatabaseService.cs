using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
///     Provides all database operations for <see cref="SlackMessageTemplate"/>
/// </summary>
public class SlackMessageTemplateDatabaseService : ISlackMessageTemplateDatabaseService
{
    /// <summary>
    ///     Retrieves a Slack message template by its ID
    /// </summary>
    /// <param name="context">The database context instance</param>
    /// <param name="id">The ID of the Slack message template to retrieve</param>
    /// <returns>The Slack message template or null if not found</returns>
    public SlackMessageTemplate? GetById(ApplicationDbContext context, int id)
    {
        // Find returns an entity the context is already tracking before it queries the database.
        return context.SlackMessageTemplates.Find(id);
    }

    /// <summary>
    ///     Adds a new Slack message template to the database
    /// </summary>
    /// <param name="context">The database context instance</param>
    /// <param name="channel">The Slack channel identifier</param>
    /// <param name="message">The message text</param>
    /// <param name="ruleId">The rule ID used to trigger this template</param>
    /// <returns>The newly created Slack message template</returns>
    public SlackMessageTemplate AddTemplate(ApplicationDbContext context, string channel, string? message, int? ruleId)
    {
        var template = new SlackMessageTemplate
        {
            Channel = channel,
            Message = message,
            RuleId = ruleId
        };

        // Entity is the same instance that was added; after SaveChanges it carries the generated
        // Id.
        template = context.SlackMessageTemplates.Add(template).Entity;
        context.SaveChanges();

        return template;
    }

    /// <summary>
    ///     Updates the rule ID of a Slack message template
    /// </summary>
    /// <param name="context">The database context instance</param>
    /// <param name="template">The template to update</param>
    /// <param name="ruleId">The new rule ID</param>
    public void UpdateTemplateRuleId(ApplicationDbContext context, SlackMessageTemplate template, int ruleId)
    {
        // The template must be tracked by this same context, or SaveChanges will not persist the
        // new rule id.
        template.RuleId = ruleId;
        context.SaveChanges();
    }

    /// <summary>
    ///     Deletes Slack message templates that are associated with the specified rule IDs
    /// </summary>
    /// <param name="context">The database context instance</param>
    /// <param name="ruleIds">The collection of rule IDs to delete templates for</param>
    public void DeleteByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds)
    {
        // Templates with a null RuleId are never deleted here. Whether ruleIds is turned into SQL
        // depends on how DeleteWhere translates the expression.
        context.DeleteWhere<SlackMessageTemplate>(c => c.RuleId.HasValue && ruleIds.Contains(c.RuleId.Value));
    }
}
