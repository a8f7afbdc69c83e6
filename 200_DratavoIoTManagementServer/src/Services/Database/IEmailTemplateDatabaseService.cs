using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <summary>
/// Email Template database service interface.
/// </summary>
public interface IEmailTemplateDatabaseService
{
    /// <summary>
    /// Gets an email template by its id from database.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="id">The Email template id.</param>
    /// <returns>The email template.</returns>
    EmailTemplate GetById(ApplicationDbContext context, int id);

    /// <summary>
    /// Adds an email template to the database.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="recipients">The recipients of the email.</param>
    /// <param name="subject">The email subject.</param>
    /// <param name="textBody">The email text body.</param>
    /// <param name="ruleId">The notification rule id.</param>
    /// <returns>The email template.</returns>
    EmailTemplate AddEmailTemplate(ApplicationDbContext context, string[] recipients, string subject, string textBody, int? ruleId);

    /// <summary>
    /// Updates the email template's rule id.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="template">The email template.</param>
    /// <param name="ruleId">The notification rule id.</param>
    void UpdateEmailTemplateRuleId(ApplicationDbContext context, EmailTemplate template, int ruleId);

    /// <summary>
    /// Deletes email templates by rule ids.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="ruleIds">The list of rule ids.</param>
    void DeleteByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds);
}
