using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
///     Provides all database operations for <see cref="SMSTemplate"/>
/// </summary>
public class SMSTemplateDatabaseService : ISMSTemplateDatabaseService
{
    /// <summary>
    ///     Retrieves an SMS template by its ID
    /// </summary>
    /// <param name="context">The database context instance</param>
    /// <param name="id">The ID of the SMS template to retrieve</param>
    /// <returns>The SMS template or null if not found</returns>
    public SMSTemplate? GetById(ApplicationDbContext context, int id)
    {
        // Find returns an entity the context is already tracking before it queries the database.
        return context.SMSTemplates.Find(id);
    }

    /// <summary>
    ///     Adds a new SMS template to the database
    /// </summary>
    /// <param name="context">The database context instance</param>
    /// <param name="recipients">The list of SMS recipients</param>
    /// <param name="textBody">The SMS message body</param>
    /// <param name="ruleId">The rule ID used to trigger this template</param>
    /// <returns>The newly created SMS template</returns>
    public SMSTemplate AddSMSTemplate(ApplicationDbContext context, string[] recipients, string textBody, int? ruleId)
    {
        var template = new SMSTemplate
        {
            Recipients = recipients,
            TextBody = textBody,
            RuleId = ruleId
        };

        // Entity is the same instance that was added; after SaveChanges it carries the generated
        // Id.
        template = context.SMSTemplates.Add(template).Entity;
        context.SaveChanges();

        return template;
    }

    /// <summary>
    ///     Updates the rule ID of an SMS template
    /// </summary>
    /// <param name="context">The database context instance</param>
    /// <param name="template">The template to update</param>
    /// <param name="ruleId">The new rule ID</param>
    public void UpdateSMSTemplateRuleId(ApplicationDbContext context, SMSTemplate template, int ruleId)
    {
        // The template must be tracked by this same context, or SaveChanges will not persist the
        // new rule id.
        template.RuleId = ruleId;
        context.SaveChanges();
    }

    /// <summary>
    ///     Deletes SMS templates that are associated with the specified rule IDs
    /// </summary>
    /// <param name="context">The database context instance</param>
    /// <param name="ruleIds">The collection of rule IDs to delete templates for</param>
    public void DeleteByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds)
    {
        // Templates with a null RuleId are never deleted here, and an empty ruleIds deletes
        // nothing.
        context.DeleteWhere<SMSTemplate>(c => c.RuleId.HasValue && ruleIds.Contains(c.RuleId.Value));
    }
}
