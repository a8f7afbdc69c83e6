/*
 * Contract for sending email, either plain or HTML with named attachment streams, or built from a
 * stored template for a list of affected devices with a result callback. The template methods take
 * the caller's ApplicationDbContext, so creating, re-linking and deleting templates happen in the
 * caller's unit of work.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Messaging;

public interface IEmailService : IDisposable
{
	/// <summary>
	/// The bool result reports the send outcome; the dictionary keys name the attachment streams.
	/// </summary>
	Task<bool> SendEmailSynchronouslyAsync(string[] recipients, string subject, string body,
		Dictionary<string, Stream> attachmentStreams);

	Task<bool> SendHtmlEmailSynchronouslyAsync(string[] recipients, string subject, string plainBody, string htmlBody,
		Dictionary<string, Stream> attachmentStreams);

	Task SendDevicesRelatedEmailWithTemplateIdAsync(int emailTemplateId,
		IList<IDevice> affectedDevices,
		string actionName,
		ActionResultCallback callback);

	EmailTemplate CreateEmailTemplate(ApplicationDbContext context, ConditionActionView action);
	/// <summary>
	/// Assigns the given rule id to every template in the list.
	/// </summary>
	void UpdateEmailTemplatesRuleId(ApplicationDbContext context, List<EmailTemplate> templates, int ruleId);
	void DeleteEmailTemplateByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds);
	EmailTemplate GetEmailTemplate(ApplicationDbContext context, int emailTemplateId);
	/// <summary>
	/// Takes a user id and a feedback view instead of recipients.
	/// </summary>
	Task SendUserFeedbackEmailSynchronouslyAsync(int userId, EmailFeedbackView emailFeedback);

	bool IsEmailConfigEnabled(ApplicationDbContext context);
}
