using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Services.Messaging;

/// <summary>
/// Service used for sending slack messages
/// </summary>
public interface ISlackService : IDisposable
{
    /// <summary>
    /// Checks if Slack integration is configured.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <returns>True if Slack is configured, False otherwise.</returns>
    bool IsSlackConfigEnabled(ApplicationDbContext context);

    /// <summary>
    /// Tests the Slack configuration by sending a test message to the bot and the specified Slack channel or username.
    /// </summary>
    /// <param name="config">The Slack configuration data to be used for authentication.</param>
    /// <param name="channel">The Slack channel or user to send the test message to.</param>
    /// <param name="text">Test message text.</param>
    Task TestSlackConfigAsync(SlackConfig config, string channel, string text);

    /// <summary>
    /// Creates a Slack message template.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="action">The send slack message notification action to use as the template.</param>
    /// <returns>The created Slack message template.</returns>
    SlackMessageTemplate CreateMessageTemplate(ApplicationDbContext context, ConditionActionView action);

    /// <summary>
    /// Loads one Slack template by id from the given context.
    /// </summary>
    SlackMessageTemplate GetMessageTemplate(ApplicationDbContext context, int templateId);

    /// <summary>
    /// Updates Slack templates with the specified rule ID.
    /// </summary>
    /// <param name="context">Database context to update templates in.</param>
    /// <param name="templates">The Slack templates to associate with the rule ID.</param>
    /// <param name="ruleId">The rule ID the templates should be attached to. 0 if the Slack template should not be attached to any rule.</param>
    void UpdateMessageTemplatesRuleId(ApplicationDbContext context, List<SlackMessageTemplate> templates, int ruleId);

    /// <summary>
    /// Deletes Slack templates for the specified rule IDs.
    /// </summary>
    /// <param name="context">Database context to remove the templates from.</param>
    /// <param name="ruleIds">The rule IDs used to determine which templates should be deleted.</param>
    void DeleteMessageTemplateByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds);


    /// <summary>
    /// Sends a Slack message for devices related rule.
    /// </summary>
    /// <param name="templateId"></param>
    /// <param name="affectedDevices">List of devices targeted by rule.</param>
    /// <param name="actionName">Display the action used to generate this notification.</param>
    /// <param name="callback">An optional callback method to call with some resulting statistics. May be null.</param>
    Task PostDevicesRelatedMessageWithTemplateIdAsync(int templateId, IList<IDevice> affectedDevices, string actionName, ActionResultCallback? callback);

    /// <summary>
    /// Posts to a channel and awaits the result. The attachments are keyed by display name and
    /// carry their streams.
    /// </summary>
    Task PostMessageSynchronouslyAsync(string channel, string text, Dictionary<string, Stream> attachmentPaths);
}
