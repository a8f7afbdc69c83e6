/*
 * Contract for posting Slack messages: checking and testing the Slack configuration, managing
 * message templates tied to rules through the caller's ApplicationDbContext, and posting either a
 * device-related message built from a stored template or a plain message with attachments to a
 * channel. The template methods mirror the email and SMS services, with create, get, re-link to a
 * rule id and delete by rule ids.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Messaging;

public interface ISlackService : IDisposable
{
	/// <summary>
	/// Check Slack Configurations
	/// </summary>
	/// <returns>True if Slack config found</returns>
	bool IsSlackConfigEnabled(ApplicationDbContext context);

	/// <summary>
	/// Test slack connection with current configuration.
	/// </summary>
	/// <param name="config">Slack configuration</param>
	/// <param name="channel">Slack channel</param>
	/// <param name="text">Message text</param>
	Task TestSlackConfigAsync(SlackConfig config, string channel, string text);

	SlackMessageTemplate CreateMessageTemplate(ApplicationDbContext context, ConditionActionView action);
	SlackMessageTemplate GetMessageTemplate(ApplicationDbContext context, int templateId);
	void UpdateMessageTemplatesRuleId(ApplicationDbContext context, List<SlackMessageTemplate> templates, int ruleId);
	void DeleteMessageTemplateByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds);
	/// <summary>
	/// The callback receives the action result for the affected devices; actionName names the
	/// action that produced them.
	/// </summary>
	Task PostDevicesRelatedMessageWithTemplateIdAsync(int templateId,IList<IDevice> affectedDevices,
			string actionName, ActionResultCallback callback);
	/// <summary>
	/// The dictionary keys name the attachments and the values carry their content as streams.
	/// </summary>
	Task PostMessageSynchronouslyAsync(string channel, string text, Dictionary<string, Stream> attachmentPaths);
}
