/*
 * Declares storage for email templates: fetch by id, add one with recipients, subject, body and an
 * optional rule id, set a template's rule id, and delete by rule ids.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Database service for <see cref="EmailTemplate"/>.
/// </summary>
public interface IEmailTemplateDatabaseService
{
    EmailTemplate GetById(ApplicationDbContext context, int id);
    EmailTemplate AddEmailTemplate(ApplicationDbContext context, string[] recipients, string subject, string textBody, int? ruleId);
    void UpdateEmailTemplateRuleId(ApplicationDbContext context, EmailTemplate template, int ruleId);
    void DeleteByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds);
}
