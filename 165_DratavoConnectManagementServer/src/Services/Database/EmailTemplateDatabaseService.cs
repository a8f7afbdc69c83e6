/*
 * Reads, creates, relinks and bulk-deletes EmailTemplate rows through an ApplicationDbContext that
 * the caller passes in; the class never creates or disposes it. Adding a template and changing its
 * rule id both save at once.
 */
using System.Linq.Expressions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <inheritdoc />
public class EmailTemplateDatabaseService : IEmailTemplateDatabaseService
{
    /// <inheritdoc />
    public EmailTemplate GetById(ApplicationDbContext context, int id)
    {
        // Find checks entities this context already tracks before it queries, and returns null
        // when no row has the id.
        return context.EmailTemplates.Find(id);
    }

    /// <inheritdoc />
    public EmailTemplate AddEmailTemplate(ApplicationDbContext context, string[] recipients, string subject, string textBody,
        int? ruleId)
    {
        var emailTemplate = new EmailTemplate
        {
            Recipients = recipients,
            Subject = subject,
            TextBody = textBody,
            RuleId = ruleId,
        };
        emailTemplate = context.EmailTemplates.Add(emailTemplate).Entity;
        context.SaveChanges();

        return emailTemplate;
    }

    /// <inheritdoc />
    public void UpdateEmailTemplateRuleId(ApplicationDbContext context, EmailTemplate template, int ruleId)
    {
        template.RuleId = ruleId;
        // This saves the new RuleId only if the template is tracked by this same context.
        context.SaveChanges();
    }

    /// <inheritdoc />
    public void DeleteByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds)
    {
        // Templates whose RuleId is null are never matched, and an empty ruleIds deletes nothing.
        context.DeleteWhere<EmailTemplate>(c => c.RuleId.HasValue && ruleIds.Contains(c.RuleId.Value));
    }
}
