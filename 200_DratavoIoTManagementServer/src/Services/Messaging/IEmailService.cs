using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Services.Messaging;

/// <summary>
/// Mail Service used for sending/queueing SMTP mail messages
/// </summary>
public interface IEmailService : IDisposable
{
    /// <summary>
    /// Sends an email message asynchronously using the specified subject, body, and recipients.
    /// </summary>
    /// <param name="recipients">The list of recipients.</param>
    /// <param name="subject">The subject of the email.</param>
    /// <param name="body">The body of the email.</param>
    /// <param name="attachmentStreams">Key/Value Pairs of attachments. Key is the attachment display name and the value is the stream</param>
    Task<bool> SendEmailSynchronouslyAsync(string[] recipients, string subject, string body, Dictionary<string, Stream> attachmentStreams);

    /// <summary>
    /// Sends an email with plain text fallback and HTML body asynchronously using the specified subject, body, and recipients.
    /// </summary>
    /// <param name="recipients">The list of recipients.</param>
    /// <param name="subject">The subject of the email.</param>
    /// <param name="plainBody">The plain text body of the email, this is used as fallback</param>
    /// <param name="htmlBody">The html body of the email.</param>
    /// <param name="attachmentStreams">Key/Value Pairs of attachments. Key is the attachment display name and the value is the stream</param>
    Task<bool> SendHtmlEmailSynchronouslyAsync(string[] recipients, string subject, string plainBody, string htmlBody, Dictionary<string, Stream> attachmentStreams);

    /// <summary>
    /// Sends an email for devices related rule.
    /// </summary>
    /// <param name="emailTemplateId"></param>
    /// <param name="affectedDevices">List of devices targeted by rule.</param>
    /// <param name="actionName">Display the action used to generate this notification.</param>
    /// <param name="callback">An optional callback method to call with some resulting statistics. May be null.</param>
    Task SendDevicesRelatedEmailWithTemplateIdAsync(int emailTemplateId, IList<IDevice> affectedDevices,
        string actionName, ActionResultCallback? callback);

    /// <summary>
    /// Creates an email template.
    /// </summary>
    /// <param name="context">Database context to save template to.</param>
    /// <param name="action">The send email notification action to use as the template.</param>
    /// <returns>The created email template.</returns>
    EmailTemplate CreateEmailTemplate(ApplicationDbContext context, ConditionActionView action);

    /// <summary>
    /// Updates email templates with the specified rule ID.
    /// </summary>
    /// <param name="context">Database context to update templates in.</param>
    /// <param name="templates">The email templates to associate with the rule ID.</param>
    /// <param name="ruleId">The rule ID the templates should be attached to. 0 if the email template should not be attached to any rule.</param>
    void UpdateEmailTemplatesRuleId(ApplicationDbContext context, List<EmailTemplate> templates, int ruleId);

    /// <summary>
    /// Deletes email templates for the specified rule IDs.
    /// </summary>
    /// <param name="context">Database context to remove the templates from.</param>
    /// <param name="ruleIds">The rule IDs used to determine which templates should be deleted.</param>
    void DeleteEmailTemplateByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds);

    /// <summary>
    /// Loads one email template by id from the given context.
    /// </summary>
    EmailTemplate GetEmailTemplate(ApplicationDbContext context, int emailTemplateId);

    /// <summary>
    /// Sends an email that has been queued on message queue.
    /// </summary>
    Task SendUserFeedbackEmailSynchronouslyAsync(int userId, EmailFeedbackView emailFeedback);

    /// <summary>
    /// Checks if the email configuration is enabled.
    /// </summary>
    /// <param name="context">The database context for accessing email configuration settings.</param>
    /// <returns>True if email configuration is enabled, False otherwise.</returns>
    bool IsEmailConfigEnabled(ApplicationDbContext context);
}
