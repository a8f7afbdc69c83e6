/*
 * Slack service contract with start and stop calls for message posting, a config check, a test
 * post from a given SlackConfig, template create, fetch, rule-id update and delete, and posting
 * either from a template or as raw text with attachments. Most members take the caller's
 * ApplicationDbContext.
 */
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services
{
    /// <summary>
    /// The interface of Slack service.
    /// </summary>
    public interface ISlackService
    {
        void StartPostingMessagesTask();
        void StopPostingMessagesTask();
        bool IsSlackConfigEnabled(ApplicationDbContext context);

        /// <summary>
        /// Takes the configuration as an argument instead of a database context.
        /// </summary>
        Task TestSlackConfigAsync(SlackConfig config, string channel, string text);
        SlackMessageTemplate CreateMessageTemplate(ApplicationDbContext context, ConditionActionView action);
        SlackMessageTemplate GetMessageTemplate(ApplicationDbContext context, int templateId);
        void UpdateMessageTemplatesRuleId(ApplicationDbContext context, List<SlackMessageTemplate> templates, int ruleId);
        void DeleteMessageTemplateByRuleId(ApplicationDbContext context, int ruleId);

        /// <summary>
        /// Returns void, so callers cannot await a template-based post.
        /// </summary>
        void PostMessageWithTemplateId(ApplicationDbContext context, int templateId, IList<IDevice> affectedDevices, string actionName);
        Task PostMessageAsync(ApplicationDbContext context, string channel, string text, Dictionary<string, Stream> attachmentPaths);
    }
}
