/*
 * Turns three kinds of Slack send requests into Slack API calls and reports each outcome: test
 * posts and plain posts whose caller waits for the result, and device-alert posts built from
 * stored rule templates. Every request goes to the action scheduler, which hands batches back to
 * AddToBufferAsync. That method either feeds the rate-limited buffer or calls ActionHandlerAsync
 * directly. ActionHandlerAsync loads and validates the configuration, connects the client and
 * dispatches on message type to one of three post methods. The shared slackConfig field is
 * overwritten by the settings check, by each send and by the token-refresh handler. Message text
 * is HTML-escaped either when a template is stored or at send time, depending on the path.
 */
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common.RateLimiting;
using Dratavo.Connect.ManagementServer;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Slack;
using Dratavo.Connect.ManagementServer.Slack.Message;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Dratavo.Connect.Telemetry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Messaging
{
    /// <summary>
    /// Sends Slack messages for test calls, plain posts with attachments and rule-triggered device
    /// alerts. Every send goes through the action scheduler, then either the rate-limited buffer or
    /// a direct call to ActionHandlerAsync. The Slack configuration is read again from settings
    /// each time it is needed, except for a test call, which sends with the configuration it is given.
    /// </summary>
    public class SlackService : ISlackService, IDisposable
    {
        /// <summary>
        /// Footer of test messages, and also the fallback notification text when a device-alert
        /// template message is blank.
        /// </summary>
        private const string TestMessageFooter = "Test message from DRATAVO Connect";
        private const string RequestTitle = "SendSlackMessage";
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext<SlackService>();
        private MessagingTeleHub teleHub;
        /// <summary>
        /// Stays null when Slack rate limiting is missing or disabled in settings, and
        /// AddToBufferAsync checks for that null to choose the direct path.
        /// </summary>
        private RateLimitedBuffer<SlackBucket, SlackSendActionRequest, SlackSentResult> rateLimitedBuffer;
        /// <summary>
        /// Cancelled only by Dispose; ActionHandlerAsync checks it before connecting and again
        /// before sending, and passes its token on the direct path.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private readonly ISlackApiClient slackClient;
        /// <summary>
        /// Shared between calls and overwritten by IsSlackConfigEnabled, ActionHandlerAsync and
        /// ProcessTokenRefreshed, so it holds whichever configuration was read last.
        /// </summary>
        private SlackConfig slackConfig;

        public SlackService(ISlackApiClient slackClient,
            ISlackMessageTemplateDatabaseService slackMessageTemplateDatabaseService,
            ISettingsDatabaseService settingsDatabaseService,
            IMsDbContextFactory msDbContextFactory,
            IBrowserNotificationService browserNotificationService,
            IActionScheduler actionScheduler,
            IActionResultTracker actionResultTracker,
            ITelemetryService telemetryService)
        {
            SlackMessageTemplateDatabaseService = slackMessageTemplateDatabaseService;
            SettingsDatabaseService = settingsDatabaseService;
            MsDbContextFactory = msDbContextFactory;
            BrowserNotificationService = browserNotificationService;
            ActionScheduler = actionScheduler;
            ActionResultTracker = actionResultTracker;

            this.teleHub = telemetryService.GetTelemetryHub<MessagingTeleHub>("Messaging");
            this.slackClient = slackClient;

            // Every token the client refreshes is written back to the stored settings by
            // ProcessTokenRefreshed.
            this.slackClient.OnTokenRefreshed += ProcessTokenRefreshed;

            // Must run before the handler is registered, so the buffer exists before the scheduler
            // can deliver any batch.
            ConfigureRateLimiting(msDbContextFactory, settingsDatabaseService, telemetryService);

            // From here on, the scheduler hands requests of this type id to AddToBufferAsync in
            // batches.
            ActionScheduler.RegisterHandler(
                AddToBufferAsync,
                RequestTypeIds.SentSlackMessage
            );
        }

        private void ConfigureRateLimiting(IMsDbContextFactory msDbContextFactory, ISettingsDatabaseService settingsDatabaseService, ITelemetryService telemetryService)
        {
            using (var context = msDbContextFactory.CreateNewApplicationDbContext())
            {
                var rateLimitingConfig = settingsDatabaseService.FindSettingByName<RateLimitingConfig>(context, "RateLimitingConfig");

                var slackConfig = rateLimitingConfig.Slack;
                // A null Slack section and a disabled one are treated alike: no buffer is made.
                if (slackConfig?.IsEnabled != true)
                {
                    return;
                }

                var rateLimitingTeleHub = telemetryService.GetTelemetryHub<SlackRateLimitingTeleHub>("SlackRateLimiting");

                // The buffer is given ActionHandlerAsync as its worker, so buffered and direct
                // sends are processed the same way.
                rateLimitedBuffer = new RateLimitedBuffer<SlackBucket, SlackSendActionRequest, SlackSentResult>(
                    slackConfig,
                    ActionHandlerAsync,
                    rateLimitingTeleHub
                );

                rateLimitedBuffer.Start();
            }
        }

        private ISlackMessageTemplateDatabaseService SlackMessageTemplateDatabaseService { get; }
        private ISettingsDatabaseService SettingsDatabaseService { get; }
        private IMsDbContextFactory MsDbContextFactory { get; }
        private IBrowserNotificationService BrowserNotificationService { get; }
        private IActionScheduler ActionScheduler { get; }
        private IActionResultTracker ActionResultTracker { get; }

        /// <summary>
        /// One item id, 0, shared by every waiting send; it is used both for the callback and for
        /// the request it belongs to.
        /// </summary>
        private static IEnumerable<int> ActionResultCallbackItemId = new[] { 0 };

        public void Dispose()
        {
            // Cleanup resources if needed
            cancellationTokenSource.Cancel();
        }

        public bool IsSlackConfigEnabled(ApplicationDbContext context)
        {
            // Besides answering, this stores the setting it read into the shared slackConfig
            // field.
            slackConfig = SettingsDatabaseService.FindSettingByName<SlackConfig>(context, "SlackConfig");
            return slackConfig != null && slackConfig.Enabled;
        }

        /// <summary>
        /// Text such as "a&lt;b" is sent as "a&amp;lt;b". Whitespace-only text like "  " gets the
        /// footer as notification text, while the section keeps the spaces; only null or empty text
        /// becomes a single space there.
        /// </summary>
        public async Task TestSlackConfigAsync(SlackConfig config, string channel, string text)
        {
            // Escape HTML special characters before use
            var escapedText = EscapeText(text);
            // Ensure the text is not empty for test messages
            var safeText = string.IsNullOrWhiteSpace(escapedText) ? TestMessageFooter : escapedText;
            // Ensure the text is not empty for typed sections
            var safeMarkdown = string.IsNullOrEmpty(escapedText) ? " " : escapedText;

            var message = new SlackMessage
            {
                Channel = channel,
                Text = safeText,
                Blocks = [
                    new SlackSectionBlock
                    {
                        Text = new SlackMarkdownBlock(safeMarkdown)
                    },
                    new SlackContextBlock
                    {
                        // footer for the test function
                        Elements = [new SlackMarkdownBlock(TestMessageFooter)]
                    }
                ]
            };

            // Carrying Config makes ActionHandlerAsync use this configuration instead of the
            // stored one, and pass true as the second argument of ConnectAsync. The RawMessage
            // type reaches the switch's default branch, PostRawMessageAsync.
            var template = new SlackActionTemplate
            {
                MessageType = SlackMessageTypes.RawMessage,
                RawMessage = message,
                Config = config
            };

            // We directly use rawMessage since itâ€™s already a valid Slack message object
            await PostMessageSynchronouslyInternalAsync(template);
        }

        /// <summary>
        /// The message is escaped here once, before storage, and the template starts with a null
        /// rule id until UpdateMessageTemplatesRuleId sets it. A missing channel throws, while a
        /// missing message becomes a single space.
        /// </summary>
        public SlackMessageTemplate CreateMessageTemplate(ApplicationDbContext context, ConditionActionView action)
        {
            // GetInputValue needs a dictionary to search, so null inputs become an empty one,
            // which then fails on the required channel.
            if (action.Inputs == null)
            {
                action.Inputs = new Dictionary<string, InputView>();
            }

            string channel = GetInputValue(action.Inputs, "Channel");
            string message = EscapeText(GetInputValue(action.Inputs, "Message"));
            return SlackMessageTemplateDatabaseService.AddTemplate(context, channel, message, null);
        }

        public SlackMessageTemplate GetMessageTemplate(ApplicationDbContext context, int templateId)
        {
            var template = SlackMessageTemplateDatabaseService.GetById(context, templateId);
            // Reached during a device-alert send too, so a template deleted after its rule fired
            // makes that send fail rather than post nothing.
            if (template == null)
            {
                var message = $"Not found Slack message template with id {templateId}";
                Log.Error(message);
                throw new EntityNotFoundException(ErrorCode.NotFoundSlackMessageTemplate, nameof(templateId), message);
            }

            return template;
        }

        public void UpdateMessageTemplatesRuleId(ApplicationDbContext context, List<SlackMessageTemplate> templates, int ruleId)
        {
            // An empty list makes no database calls.
            foreach (var template in templates)
            {
                // Messages were already escaped when the template was created.

                SlackMessageTemplateDatabaseService.UpdateTemplateRuleId(context, template, ruleId);
            }
        }

        public void DeleteMessageTemplateByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds)
        {
            SlackMessageTemplateDatabaseService.DeleteByRuleIds(context, ruleIds);
        }

        /// <summary>
        /// Queues the alert and returns without waiting; the outcome reaches only the given
        /// callback.
        /// </summary>
        public async Task PostDevicesRelatedMessageWithTemplateIdAsync(int templateId, IList<IDevice> affectedDevices, string actionName, ActionResultCallback callback)
        {
            if (affectedDevices == null)
            {
                // With no devices the alert posts without its footer and without the device file.
                affectedDevices = Array.Empty<IDevice>();
            }

            var template = new SlackActionTemplate
            {
                MessageType = SlackMessageTypes.DevicesRelated,
                TemplateId = templateId,
                ActionName = actionName,
                AffectedDevices = affectedDevices,
            };

            // The template id, as a string, is the first argument of the request builder.
            var request = SlackSendActionRequest.BuildDevicesRelatedActionRequest(templateId.ToString(), RequestTitle, template, callback);

            await ActionScheduler.EnqueueAsync(request);
        }

        /// <summary>
        /// Completes only when the final result comes back, and throws if that result failed.
        /// </summary>
        public async Task PostMessageSynchronouslyAsync(
            string channel,
            string text,
            Dictionary<string, Stream>? attachmentStreams
        )
        {
            var template = new SlackActionTemplate
            {
                MessageType = SlackMessageTypes.Common,
                Text = text,
                Channel = channel,
                AttachmentStreams = attachmentStreams
            };

            await PostMessageSynchronouslyInternalAsync(template);
        }

        /// <summary>
        /// Bridges the scheduler's callback style to an awaitable task for both
        /// TestSlackConfigAsync and PostMessageSynchronouslyAsync.
        /// </summary>
        private async Task PostMessageSynchronouslyInternalAsync(SlackActionTemplate actionTemplate)
        {
            var tcs = new TaskCompletionSource();

            var callback = ActionResultCallback.Create(
                ActionResultCallbackItemId,
                async (callback, resultContext) =>
                {
                    // The callback may be invoked before the result is final; only the final call
                    // completes the task.
                    if (resultContext.Final)
                    {
                        resultContext.Results.TryGet(out SlackSentResult result);
                        if (resultContext.Success)
                        {
                            tcs.SetResult();
                        }
                        else
                        {
                            // Prefers the send's own exception and falls back to the result
                            // description when no SlackSentResult was recorded.
                            tcs.SetException(result?.Exception ?? new Exception(resultContext.Description));
                        }
                    }
                }
            );

            var request = SlackSendActionRequest.BuildCommonActionRequest(ActionResultCallbackItemId, null, RequestTitle, actionTemplate, callback);

            // The callback is set up before the request is queued, so a fast result cannot be
            // missed; the task then waits until the callback completes it.
            await ActionScheduler.EnqueueAsync(request);
            await tcs.Task;
        }

        /// <summary>
        /// With a buffer, messages are queued and sent later at the buffer's pace. Without one,
        /// each message is sent in turn here and reports its own result before the next starts.
        /// </summary>
        private async Task AddToBufferAsync(IEnumerable<SlackBucket> messages)
        {
            if (rateLimitedBuffer != null)
            {
                foreach (var message in messages)
                {
                    await rateLimitedBuffer.EnqueueAsync(message);
                }
            }
            else
            {
                foreach (var message in messages)
                {
                    var result = await ActionHandlerAsync(message, cancellationTokenSource.Token);

                    await message.ReportProcessedAsync(result);
                }
            }
        }

        /// <summary>
        /// Works in two phases. Setup failures (cancellation, missing or disabled configuration,
        /// connect errors) skip sending, and send failures are caught separately. Either way the
        /// method returns a failed result instead of throwing, and each failure counts once in
        /// telemetry.
        /// </summary>
        private async Task<MessageServiceProcessingResult<SlackSentResult>> ActionHandlerAsync(SlackBucket message, CancellationToken cancellationToken)
        {
            Exception? globalException = null;
            ApplicationDbContext? context = null;
            MessageServiceProcessingResult<SlackSentResult>? result = null;

            try
            {
                try
                {
                    if (cancellationTokenSource.IsCancellationRequested)
                    {
                        throw new Exception("Cancelled");
                    }

                    // The context is kept open for the send phase because device alerts load their
                    // template through it; the finally block disposes it.
                    context = MsDbContextFactory.CreateNewApplicationDbContext();
                    // Settings are reread for every message that carries no test configuration, so
                    // a configuration change or a refreshed token takes effect without a restart.
                    // This also overwrites the shared slackConfig field.
                    slackConfig = message.Config ?? SettingsDatabaseService.FindSettingByName<SlackConfig>(context, "SlackConfig");

                    ValidateSlackConfig(slackConfig);

                    // A stored configuration connects with false and a test configuration with
                    // true.
                    await slackClient.ConnectAsync(slackConfig, message.Config != null).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    teleHub?.CountSlackSentFailed();

                    globalException = ex;
                }

                // Starts as the setup failure, so a failed setup goes straight to a failed result.
                Exception? messageException = globalException;
                if (messageException == null)
                {
                    try
                    {
                        // Checked again because Dispose may run while connecting.
                        if (cancellationTokenSource.IsCancellationRequested)
                        {
                            throw new Exception("Cancelled");
                        }

                        // Any type other than Common and DevicesRelated is posted as a prebuilt
                        // raw message.
                        switch (message.MessageType)
                        {
                            case SlackMessageTypes.Common:
                                await PostCommonMessageAsync(message);
                                break;
                            case SlackMessageTypes.DevicesRelated:
                                await PostDevicesRelatedMessageAsync(context, message);
                                break;
                            default:
                                await PostRawMessageAsync(message);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        teleHub?.CountSlackSentFailed();
                        messageException = ex;

                        Log.Error(ex, "Exception thrown while sending slack message");
                    }
                }

                // ShouldContinue is true for success and failure alike, and the exception, or
                // null, travels in the SlackSentResult for callers such as the waiting test send.
                result = new MessageServiceProcessingResult<SlackSentResult>
                {
                    Success = (messageException == null),
                    ErrorMessage = messageException?.Message,
                    ShouldContinue = true,
                    ActionResult = new SlackSentResult(messageException)
                };
            }
            finally
            {
                context?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Text is escaped here at send time, and empty text becomes a single space for the section
        /// block. With attachments the text goes with the file upload instead of a message.
        /// </summary>
        private async Task PostCommonMessageAsync(SlackBucket messageTemplate)
        {
            try
            {
                string text;
                if (string.IsNullOrEmpty(messageTemplate.Text))
                {
                    text = " ";
                }
                else {
                    text = EscapeText(messageTemplate.Text);
                }

                if (messageTemplate.AttachmentStreams == null || messageTemplate.AttachmentStreams.Count == 0)
                {
                    var message = new SlackMessage
                    {
                        Channel = messageTemplate.Channel,
                        Text = text,
                        Blocks = [
                            new SlackSectionBlock
                            {
                                Text = new SlackMarkdownBlock(text)
                            }
                        ]
                    };

                    await slackClient.PostMessageAsync(message).ConfigureAwait(false);
                    teleHub?.CountSlackSent();
                }
                else
                {
                    await slackClient.UploadFilesAsync(messageTemplate.Channel, text, messageTemplate.AttachmentStreams).ConfigureAwait(false);
                    teleHub?.CountSlackFilesUploaded();
                }
            }
            catch (BaseException ex)
            {
                Log.Error(ex, "Exception happens while posting Slack message");
                // Cuts from the last parenthesis on, so "Send failed (details)" becomes "Send
                // failed ".
                string message = UserFriendlyMessage(ex.Message);
                BrowserNotificationService.SendSimpleErrorNotification(BrowserNotificationType.SlackSendMessageFailure, ex.ErrorCode, message);

                throw;
            }
        }

        /// <summary>
        /// Builds the alert from a stored template, posts it, then uploads the device names as a
        /// text file to the same channel. If the upload fails after the post succeeded, the message
        /// stays posted but the whole send is reported as failed.
        /// </summary>
        private async Task PostDevicesRelatedMessageAsync(ApplicationDbContext context, SlackBucket messageTemplate)
        {
            SlackMessage? message = null;

            try
            {
                var template = GetMessageTemplate(context, messageTemplate.TemplateId);
                // Stored templates were escaped when created, so this text is not escaped again.
                var escaped = template.Message;

                // Add more test into message
                string footerMessage = string.Empty;
                string ruleName = string.Empty;
                if (template.Rule != null)
                {
                    ruleName = $"by the rule \"{template.Rule.Name}\" ";
                }
                var affectedDevices = messageTemplate.AffectedDevices;
                if (affectedDevices != null && affectedDevices.Count() > 0)
                {
                    // The rule part ends in a space, so both forms read correctly. With rule
                    // "Night" and 3 devices: "...DRATAVO Connect by the rule "Night" for 3
                    // devices". With no rule and 1 device: "...DRATAVO Connect for 1 device".
                    footerMessage = $"This message was triggered to send from DRATAVO Connect {ruleName}for {affectedDevices.Count()} {(affectedDevices.Count() == 1 ? "device" : "devices")}";
                }

                message = new SlackMessage
                {
                    Channel = template.Channel,
                    Text = string.IsNullOrWhiteSpace(escaped) ? TestMessageFooter : escaped,
                    Blocks = [
                        new SlackSectionBlock
                        {
                            Text = new SlackMarkdownBlock(escaped)
                        }
                    ]
                };

                // The divider and footer are added only when both the message and the footer have
                // visible text.
                if (!string.IsNullOrWhiteSpace(escaped) && !string.IsNullOrWhiteSpace(footerMessage))
                {
                    message.Blocks.Add(new SlackDividerBlock());
                    message.Blocks.Add(new SlackContextBlock
                    {
                        Elements = [new SlackMarkdownBlock(footerMessage)]
                    });
                }

                await slackClient.PostMessageAsync(message).ConfigureAwait(false);
                teleHub?.CountSlackSent();

                // Post Affected Devices as attachment file
                if (messageTemplate.AffectedDevices != null && messageTemplate.AffectedDevices.Any())
                {
                    // Devices named "A" and "B" give a file containing "A,B".
                    var bucket = string.Join(",", messageTemplate.AffectedDevices.Select(x => x.Name));
                    // The stream is disposed when the try block exits, after the awaited upload
                    // has finished with it.
                    using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(bucket));
                    var attachmentStreams = new Dictionary<string, Stream>
                    {
                        { "Affected Devices.txt", stream }
                    };
                    await slackClient.UploadFilesAsync(message.Channel, string.Empty, attachmentStreams).ConfigureAwait(false);
                    teleHub?.CountSlackFilesUploaded();
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and rethrown unchanged, without a browser
                // notification.
                Log.Error(ex, "Exception happens while posting Slack message");
                string message_ = UserFriendlyMessage(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Sends a message that was already fully built, as the test call builds it.
        /// </summary>
        private async Task PostRawMessageAsync(SlackBucket messageTemplate)
        {
            try
            {
                await slackClient.PostMessageAsync(messageTemplate.RawMessage).ConfigureAwait(false);
                teleHub?.CountSlackSent();
            }
            catch (BaseException ex)
            {
                Log.Error(ex, "Exception happens while posting Slack message");
                string message = UserFriendlyMessage(ex.Message);
                BrowserNotificationService.SendSimpleErrorNotification(BrowserNotificationType.SlackSendMessageFailure, ex.ErrorCode, message);
                // Wraps the error so the trimmed text becomes the message that ActionHandlerAsync
                // reports as ErrorMessage.
                throw new Exception(message, ex);
            }
        }

        /// <summary>
        /// Only the first value counts. For Channel with values "" and "x" the first is empty, so
        /// the method throws; a missing Message yields a single space instead.
        /// </summary>
        private static string GetInputValue(IDictionary<string, InputView> inputs, string key)
        {
            if (inputs.TryGetValue(key, out var input))
            {
                if (input.Values?.FirstOrDefault()?.Length > 0)
                {
                    return input.Values?.FirstOrDefault();
                }
            }

            if (key == "Message")
            {
                return " ";
            }

            var message = "No " + key + " is provided for Post Message on Slack action";
            Log.Error(message);
            throw new InvalidArgumentException(ErrorCode.NullInput, nameof(key), message);
        }

        /// <summary>
        /// A missing setting and a disabled one throw with different error codes, so callers can
        /// tell them apart.
        /// </summary>
        private static void ValidateSlackConfig(SlackConfig slackConfig)
        {
            if (slackConfig == null)
            {
                var message = "Cannot post Slack message without server configuration.";
                Log.Error(message);
                throw new InvalidArgumentException(ErrorCode.NotFoundSlackConfigSetting, nameof(slackConfig), message);
            }

            if (!slackConfig.Enabled)
            {
                var message = "Cannot post Slack message when Slack integration is disabled. ";
                Log.Error(message);
                throw new InvalidArgumentException(ErrorCode.SlackConfigDisabled, nameof(slackConfig), message);
            }
        }

        /// <summary>
        /// Reloads the stored setting rather than changing the cached field, puts in both new
        /// tokens, saves it, and leaves the shared field holding the updated configuration.
        /// </summary>
        private void ProcessTokenRefreshed(
            string accessToken,
            string refreshToken
        )
        {
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            slackConfig = SettingsDatabaseService.FindSettingByName<SlackConfig>(context, "SlackConfig");
            slackConfig.AccessToken = accessToken;
            slackConfig.RefreshToken = refreshToken;
            SettingsDatabaseService.UpdateSetting(context, slackConfig, "SlackConfig", true);
        }

        /// <summary>
        /// Null input returns null. If "&amp;" were replaced after "&lt;", the "&amp;" that
        /// "&amp;lt;" introduces would be escaped again, turning "&lt;" into "&amp;amp;lt;".
        /// </summary>
        private static string EscapeText(string text)
        {
            // Escape HTML special characters before use
            return text?.Replace("&", "&amp;") // must be done first
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");
        }

        /// <summary>
        /// Only the last parenthesis matters, so "Failed (a) (b)" gives "Failed (a) "; a message
        /// without one is returned unchanged.
        /// </summary>
        private static string UserFriendlyMessage(string msg)
        {
            var idx = msg.LastIndexOf('(');
            if (idx != -1)
            {
                return msg.Substring(0, idx);
            }

            return msg;
        }
    }
}
