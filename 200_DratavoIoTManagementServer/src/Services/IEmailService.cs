/*
 * Email service contract covering direct plain or HTML sending with stream attachments,
 * template-based sending to affected devices, and creating, fetching, updating the rule id of and
 * deleting templates. Every member except StartSendingEmailTask takes the caller's
 * ApplicationDbContext, so the caller chooses the context each call works with.
 */
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services
{

    /// <summary>
    /// The interface of email service.
    /// </summary>
    public interface IEmailService
    {
        void StartSendingEmailTask();

        Task<bool> SendEmail(ApplicationDbContext context, string[] recipients, string subject, string body,
            Dictionary<string, Stream> attachmentStreams);

        /// <summary>
        /// Takes the same parameters as SendEmail, plus a separate HTML body next to the plain one.
        /// </summary>
        Task<bool> SendHtmlEmail(ApplicationDbContext context, string[] recipients, string subject, string plainBody,
            string htmlBody, Dictionary<string, Stream> attachmentStreams);

        /// <summary>
        /// Returns a plain Task with no success flag, unlike the two direct senders.
        /// </summary>
        Task SendEmailWithTemplateId(ApplicationDbContext context, int emailTemplateId,
            IList<IDevice> affectedDevices, string actionName);

        EmailTemplate CreateEmailTemplate(ApplicationDbContext context, ConditionActionView action);

        /// <summary>
        /// Sets one rule id across a whole list of templates, while deletion needs only the rule
        /// id.
        /// </summary>
        void UpdateEmailTemplatesRuleId(ApplicationDbContext context, List<EmailTemplate> templates, int ruleId);
        void DeleteEmailTemplateByRuleId(ApplicationDbContext context, int ruleId);

        EmailTemplate GetEmailTemplate(ApplicationDbContext context, int emailTemplateId);

        void SendUserFeedbackEmail(ApplicationDbContext context, int userId, EmailFeedbackView emailFeedback);

        /// <summary>
        /// Queries the email configurations for the current Email setting.
        /// The isEnabled property.
        /// </summary>
        /// <returns>true for is enabled else defaults to false.</returns>
        bool IsEmailConfigEnabled(ApplicationDbContext context);
    }
}
