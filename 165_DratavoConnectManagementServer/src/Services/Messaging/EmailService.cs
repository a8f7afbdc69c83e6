/*
 * Sends the management server's emails by routing each message through the action scheduler. The
 * public send methods wrap an EmailActionTemplate in an EmailSendActionRequest and enqueue it. The
 * scheduler hands buckets back to AddToBufferAsync, which either queues them in a rate-limited
 * buffer or calls ActionHandlerAsync directly. ActionHandlerAsync reloads the email server
 * settings for each bucket, stores them in a field that the per-type send methods read, and
 * reports failure as a result instead of throwing. The synchronous variants wait for that result
 * through a callback, and the user-feedback path also runs a timeout timer held in a field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Email;
using Dratavo.Connect.Email.DataStructures;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.RateLimiting;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Dratavo.Connect.Telemetry;
using ErrorCode = Dratavo.Connect.ManagementServer.WebEntities.ErrorCode;

namespace Dratavo.Connect.ManagementServer.Services.Messaging;

/// <summary>
/// Rate limiting is decided only once, in the constructor, so a later change to the
/// RateLimitingConfig setting does not add or remove the buffer.
/// </summary>
public class EmailService : IEmailService
{
    /// <summary>
    /// Fixed subject of every feedback email; the recipient comes from
    /// MSParameterInfo.UserFeedbackEmail.
    /// </summary>
    private const string UserFeedbackEmailSubject = "User Feedback";

    /// <summary>
    /// Title passed to every EmailSendActionRequest built in this class.
    /// </summary>
    private const string RequestTitle = "SendMail";

    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// A one-element array holding 0, shared as the item id list by every synchronous request and
    /// its callback.
    /// </summary>
    private static IEnumerable<int> ActionResultCallbackItemId = new int[1];

    /// <summary>
    /// Counts sent and failed emails; every use goes through ?. so a null hub only skips counting.
    /// </summary>
    private MessagingTeleHub teleHub;

    /// <summary>
    /// Null when rate limiting is off; AddToBufferAsync then calls ActionHandlerAsync inline.
    /// </summary>
    private RateLimitedBuffer<EmailsBucket, EmailSendActionRequest, EmailSentResult> rateLimitedBuffer;

    /// <summary>
    /// Timeout timer of the feedback send in progress. CleanEmailSendTimer sets it to null, and
    /// that null is how the send path learns the timeout already fired and notified the user.
    /// </summary>
    private System.Timers.Timer userFeedbackEmailSendTimer;

    /// <summary>
    /// Overwritten by ActionHandlerAsync for every bucket and read by the internal send methods for
    /// the From address and display name, so it must be loaded before they run.
    /// </summary>
    private EmailServerConfig emailServerConfig;

    /// <summary>
    /// Cancelled by Dispose; ActionHandlerAsync checks it before loading settings and again before
    /// sending, and the direct path passes its token to the handler.
    /// </summary>
    private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    public EmailService(
        ISettingsDatabaseService settingsDatabaseService,
        IEmailTemplateDatabaseService emailTemplateDatabaseService,
        IEmailSender emailSender,
        IBrowserNotificationService browserNotificationService,
        ILicenseDatabaseService licenseDatabaseService,
        IMsDbContextFactory msDbContextFactory,
        IMacrosService macrosService,
        IActionScheduler actionScheduler,
        IActionResultTracker actionResultTracker,
        ITelemetryService telemetryService)
    {
        SettingsDatabaseService = settingsDatabaseService;
        EmailTemplateDatabaseService = emailTemplateDatabaseService;
        EmailSender = emailSender;
        BrowserNotificationService = browserNotificationService;
        LicenseDatabaseService = licenseDatabaseService;
        MsDbContextFactory = msDbContextFactory;
        MacrosService = macrosService;
        ActionScheduler = actionScheduler;
        ActionResultTracker = actionResultTracker;
        teleHub = telemetryService.GetTelemetryHub<MessagingTeleHub>("Messaging");

        // Configured before the handler is registered so that buckets arriving right after
        // registration already see the buffer when one is enabled.
        ConfigureRateLimiting(msDbContextFactory, settingsDatabaseService, telemetryService);
        ActionScheduler.RegisterHandler(AddToBufferAsync, RequestTypeIds.SentEmail);
    }

    /// <summary>
    /// Reads the Email section of the RateLimitingConfig setting with a short-lived context; a
    /// missing setting, a missing section or IsEnabled false leaves rateLimitedBuffer null.
    /// </summary>
    private void ConfigureRateLimiting(IMsDbContextFactory msDbContextFactory, ISettingsDatabaseService settingsDatabaseService, ITelemetryService telemetryService)
    {
        using ApplicationDbContext context = msDbContextFactory.CreateNewApplicationDbContext();
        RateLimitedBufferOptions emailRateLimitingConfig = settingsDatabaseService.FindSettingByName<RateLimitingConfig>(context, "RateLimitingConfig")?.Email;

        if (emailRateLimitingConfig != null && emailRateLimitingConfig.IsEnabled)
        {
            var hub = telemetryService.GetTelemetryHub<EmailRateLimitingTeleHub>("EmailRateLimiting");
            // The buffer calls ActionHandlerAsync for each bucket it releases, the same handler
            // used on the direct path.
            rateLimitedBuffer = new RateLimitedBuffer<
                EmailsBucket,
                EmailSendActionRequest,
                EmailSentResult>(
                    emailRateLimitingConfig,
                    ActionHandlerAsync,
                    hub);
            // Started here so buckets queued by AddToBufferAsync begin draining without a separate
            // call.
            rateLimitedBuffer.Start();
        }
    }

    private ISettingsDatabaseService SettingsDatabaseService { get; }

    private IEmailTemplateDatabaseService EmailTemplateDatabaseService { get; }

    private IMacrosService MacrosService { get; }

    private IBrowserNotificationService BrowserNotificationService { get; }

    private IEmailSender EmailSender { get; }

    private ILicenseDatabaseService LicenseDatabaseService { get; }

    private IMsDbContextFactory MsDbContextFactory { get; }

    private IActionScheduler ActionScheduler { get; }

    private IActionResultTracker ActionResultTracker { get; }

    /// <summary>
    /// Cancels first so handlers that have not yet sent return a "Cancelled" failure, then disposes
    /// the buffer if one was created.
    /// </summary>
    public void Dispose()
    {
        cancellationTokenSource.Cancel();
        rateLimitedBuffer?.Dispose();
    }

    /// <summary>
    /// Plain text only: the HTML body is passed as null.
    /// </summary>
    public Task<bool> SendEmailSynchronouslyAsync(string[] recipients, string subject, string body, Dictionary<string, Stream> attachmentStreams)
    {
        return SendHtmlEmailSynchronouslyAsync(recipients, subject, body, null, attachmentStreams);
    }

    /// <summary>
    /// Returns true once the email is sent; a failed send surfaces as the exception set by the
    /// callback in SendSynchronouslyAsync, so false is never returned.
    /// </summary>
    public async Task<bool> SendHtmlEmailSynchronouslyAsync(string[] recipients, string subject, string plainBody, string htmlBody, Dictionary<string, Stream> attachmentStreams)
    {
        var template = new EmailActionTemplate
        {
            MessageType = EmailMessageTypes.Common,
            Recipients = recipients,
            Subject = subject,
            PlainBody = plainBody,
            HtmlBody = htmlBody,
            AttachmentStreams = attachmentStreams
        };

        await SendSynchronouslyAsync(template);
        return true;
    }

    /// <summary>
    /// Returns as soon as the request is enqueued; the outcome reaches the caller only through
    /// callback. The template id, as a string, is the first value the request is built from.
    /// </summary>
    public async Task SendDevicesRelatedEmailWithTemplateIdAsync(
        int emailTemplateId,
        IList<IDevice> affectedDevices,
        string actionName,
        ActionResultCallback callback)
    {
        affectedDevices ??= Array.Empty<IDevice>();    // Send one email even if there is no affected device

        EmailActionTemplate template = new EmailActionTemplate
        {
            MessageType = EmailMessageTypes.DevicesRelated,
            ActionName = actionName,
            EmailTemplateId = emailTemplateId,
            AffectedDevices = affectedDevices
        };

        EmailSendActionRequest actionRequest = EmailSendActionRequest.BuildDevicesRelatedActionRequest(
            emailTemplateId.ToString(),
            RequestTitle,
            template,
            callback);

        await ActionScheduler.EnqueueAsync(actionRequest);
    }

    /// <summary>
    /// Stores a template built from a rule's Send Email action inputs. Recipients and Subject are
    /// required and throw InvalidArgumentException when absent or empty; Body may be missing.
    /// </summary>
    public EmailTemplate CreateEmailTemplate(ApplicationDbContext context, ConditionActionView action)
    {
        // With an empty dictionary in place of null, a missing input set fails with the "No
        // recipient" error rather than a null reference.
        if (action.Inputs == null)
        {
            action.Inputs = new Dictionary<string, InputView>();
        }

        string[] recipients = GetEmailRecipients(action.Inputs);
        string subject = GetEmailSubject(action.Inputs);
        string body = GetEmailBody(action.Inputs);

        return EmailTemplateDatabaseService.AddEmailTemplate(context, recipients, subject, body, null);
    }

    /// <summary>
    /// Updates each template one at a time through the same context; an empty list does nothing.
    /// </summary>
    public void UpdateEmailTemplatesRuleId(ApplicationDbContext context, List<EmailTemplate> templates, int ruleId)
    {
        foreach (EmailTemplate template in templates)
        {
            EmailTemplateDatabaseService.UpdateEmailTemplateRuleId(context, template, ruleId);
        }
    }

    public void DeleteEmailTemplateByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds)
    {
        EmailTemplateDatabaseService.DeleteByRuleIds(context, ruleIds);
    }

    /// <summary>
    /// Throws EntityNotFoundException for an unknown id; during a templated send that exception
    /// becomes a failed result in ActionHandlerAsync.
    /// </summary>
    public EmailTemplate GetEmailTemplate(ApplicationDbContext context, int emailTemplateId)
    {
        EmailTemplate emailTemplate = EmailTemplateDatabaseService.GetById(context, emailTemplateId);

        if (emailTemplate == null)
        {
            string errorMessage = $"Not found Email template with id {emailTemplateId}";
            Log.Error(errorMessage);
            throw new EntityNotFoundException(ErrorCode.NotFoundEmailTemplate, nameof(emailTemplateId), errorMessage);
        }

        return emailTemplate;
    }

    /// <summary>
    /// Sends feedback and waits while a timer notifies the user if the send takes too long.
    /// Whichever finishes first, timer or send, clears the timer field; the later one then sees
    /// null and returns without notifying, so the user gets a single notification.
    /// </summary>
    public async Task SendUserFeedbackEmailSynchronouslyAsync(int userId, EmailFeedbackView emailFeedback)
    {
        // Example: EmailTimeoutSeconds 30 gives 30000 ms; 0 or a negative value falls back to
        // 60000 ms.
        int timeoutMillisSeconds = MSParameterInfo.EmailTimeoutSeconds * 1000;
        if (timeoutMillisSeconds <= 0)
        {
            const int defaultTimeout = 60000;
            timeoutMillisSeconds = defaultTimeout;
        }

        // Checked before the timer starts, so a missing address throws without any browser
        // notification.
        if (string.IsNullOrWhiteSpace(MSParameterInfo.UserFeedbackEmail))
        {
            throw new InvalidArgumentException(ErrorCode.EmailUserFeedbackSendToAddressInvalid, nameof(MSParameterInfo.UserFeedbackEmail), "User feedback email's To address was not configured properly");
        }

        Log.Information("Sending User feedback email ...");

        userFeedbackEmailSendTimer = new System.Timers.Timer(timeoutMillisSeconds);
        // The handler captures userId so the timeout message goes to the user who sent the
        // feedback.
        userFeedbackEmailSendTimer.Elapsed += (sender, args) => { UserFeedbackEmailSendTimeoutExpired(userId); };
        userFeedbackEmailSendTimer.Start();
        try
        {
            EmailActionTemplate template = new EmailActionTemplate
            {
                MessageType = EmailMessageTypes.EmailFeedBack,
                EmailFeedback = emailFeedback
            };

            await SendSynchronouslyAsync(template);

            // Null means the timeout already fired and told the user the send failed, so no
            // success notice follows.
            if (userFeedbackEmailSendTimer == null)
            {
                return;
            }

            CleanEmailSendTimer();
            Log.Information("Sent User feedback email.");
            BrowserNotificationService.SendSimpleNotificationToUser(BrowserNotificationType.UserFeedbackEmailSendSuccess, userId);
        }
        catch (Exception exception)
        {
            // Same check on failure: after a timeout the exception is dropped instead of rethrown,
            // since the user was already notified.
            if (userFeedbackEmailSendTimer == null)
            {
                return;
            }

            CleanEmailSendTimer();
            teleHub?.CountEmailSentFailed();

            string errorMessage = $"Exception happened while sending user feedback email, Exception: {exception.Message}";
            Log.Error(errorMessage);
            BrowserNotificationService.SendSimpleErrorNotificationToUser(BrowserNotificationType.SimpleAlertFromMS, userId, ErrorCode.EmailSendingError, errorMessage);
            // Rethrows so the caller also sees the failure after the user has been notified.
            throw;
        }
    }

    /// <summary>
    /// False when the setting is missing or disabled.
    /// </summary>
    public bool IsEmailConfigEnabled(ApplicationDbContext context)
    {
        EmailServerConfig emailConfig = SettingsDatabaseService.FindSettingByName<EmailServerConfig>(context, "EmailServerConfig");
        return emailConfig != null && emailConfig.Enabled;
    }

    /// <summary>
    /// Turns the callback-based scheduler into an awaitable task. Only the final callback completes
    /// the task: success sets the result; failure sets the EmailSentResult exception if present,
    /// otherwise a new Exception carrying the description. The enqueue is awaited first, then the
    /// task, so the method returns only after the handler has finished.
    /// </summary>
    private async Task SendSynchronouslyAsync(EmailActionTemplate template)
    {
        TaskCompletionSource taskCompletionSource = new TaskCompletionSource(TaskCreationOptions.None);
        var callback = ActionResultCallback.Create(ActionResultCallbackItemId, async (callback, resultContext) =>
        {
            if (resultContext.Final)
            {
                if (resultContext.Success)
                {
                    taskCompletionSource.SetResult();
                }
                else
                {
                    // TryGet leaves emailSentResult null when no result of that type is present,
                    // which the ?? below covers.
                    resultContext.Results.TryGet(out EmailSentResult emailSentResult);

                    taskCompletionSource.SetException(emailSentResult?.Exception ?? new Exception(resultContext.Description));
                }
            }
        });

        EmailSendActionRequest actionRequest = EmailSendActionRequest.BuildCommonActionRequest(
            ActionResultCallbackItemId,
            null,
            RequestTitle,
            template,
            callback);

        await ActionScheduler.EnqueueAsync(actionRequest);
        await taskCompletionSource.Task;
    }

    private string[] GetEmailRecipients(IDictionary<string, InputView> inputs)
    {
        if (inputs.TryGetValue("Recipients", out InputView value))
        {
            // A missing first value or an empty string falls through to the error below.
            if (value.Values.FirstOrDefault()?.Length > 0)
            {
                return value.Values.FirstOrDefault()?.Split(';');
            }
        }

        string errorMessage = "No recipient is provided for Send Email action";
        Log.Error(errorMessage);
        throw new InvalidArgumentException(ErrorCode.RuleInvalidActionInput, "RecipientsKey", errorMessage);
    }

    /// <summary>
    /// Returns the first value unchanged; a missing or empty value throws.
    /// </summary>
    private string GetEmailSubject(IDictionary<string, InputView> inputs)
    {
        if (inputs.TryGetValue("Subject", out InputView value))
        {
            if (value.Values.FirstOrDefault()?.Length > 0)
            {
                return value.Values.FirstOrDefault();
            }
        }

        string errorMessage = "No Subject is provided for Send Email action";
        Log.Error(errorMessage);
        throw new InvalidArgumentException(ErrorCode.RuleInvalidActionInput, "SubjectKey", errorMessage);
    }

    /// <summary>
    /// Returns null when the Body key is absent or has no values; unlike recipients and subject,
    /// this raises no error.
    /// </summary>
    private string GetEmailBody(IDictionary<string, InputView> inputs)
    {
        if (inputs.TryGetValue("Body", out InputView value))
        {
            return value.Values.FirstOrDefault();
        }

        return null;
    }

    /// <summary>
    /// Stops and closes the timer and clears the field. Both the timeout and the send path call it,
    /// and the ?. turns the second call into a no-op.
    /// </summary>
    private void CleanEmailSendTimer()
    {
        userFeedbackEmailSendTimer?.Stop();
        userFeedbackEmailSendTimer?.Close();
        userFeedbackEmailSendTimer = null;
    }

    /// <summary>
    /// Runs on a thread-pool thread when the timer elapses. Clearing the field first is what tells
    /// SendUserFeedbackEmailSynchronouslyAsync to stay silent when the send later ends.
    /// </summary>
    private void UserFeedbackEmailSendTimeoutExpired(int userId)
    {
        CleanEmailSendTimer();

        string errorMessage = "Fail to send user feedback due to timeout";
        Log.Error(errorMessage);
        BrowserNotificationService.SendSimpleErrorNotificationToUser(BrowserNotificationType.SimpleAlertFromMS, userId, ErrorCode.EmailSendingError, errorMessage);
    }

    /// <summary>
    /// Returns the license product information; the feedback email prints its version and git hash
    /// and allows it to be null.
    /// </summary>
    private ProductInformation GetConnectVersionName(ApplicationDbContext context)
    {
        return LicenseDatabaseService.GetProductInformation(context);
    }

    /// <summary>
    /// Counts a failure and throws for a missing configuration or one with Enabled false;
    /// ActionHandlerAsync catches the exception and turns it into a failed result.
    /// </summary>
    private void ValidateEmailConfiguration(EmailServerConfig emailServerConfig)
    {
        if (emailServerConfig == null)
        {
            teleHub?.CountEmailSentFailed();
            string errorMessage = "Cannot send email without email server configuration.";
            Log.Error(errorMessage);
            throw new InvalidArgumentException(ErrorCode.SettingsNullEmailSeverConfig, nameof(emailServerConfig), errorMessage);
        }

        if (!emailServerConfig.Enabled)
        {
            teleHub?.CountEmailSentFailed();
            string errorMessage = "Cannot send email when email server is disabled. ";
            Log.Error(errorMessage);
            throw new InvalidArgumentException(ErrorCode.EmailSendingEmailConfigDisabledError, nameof(emailServerConfig), errorMessage);
        }
    }

    /// <summary>
    /// Name, Email and Message must each be non-blank; a single blank field rejects the whole form.
    /// </summary>
    private static void ValidateUserFeedbackEmailForm(EmailFeedbackView emailFeedback)
    {
        string[] emailFormFields = new[] { emailFeedback.Name, emailFeedback.Email, emailFeedback.Message };
        if (emailFormFields.Any(string.IsNullOrWhiteSpace))
        {
            throw new InvalidArgumentException(ErrorCode.EmailUserFeedbackFormInvalid, "One of the fields in the user feedback form were missed");
        }
    }

    /// <summary>
    /// Handler registered for sent-email requests. With a buffer, buckets are only queued here and
    /// sent later at the buffer's pace; without one, each bucket is sent in order and its result
    /// reported before the next one starts.
    /// </summary>
    private async Task AddToBufferAsync(IEnumerable<EmailsBucket> messages)
    {
        if (rateLimitedBuffer != null)
        {
            // add to the buffer with the rate limit
            foreach (var msg in messages)
            {
                // Queuing uses CancellationToken.None, so it is not tied to the service's
                // cancellation source.
                await rateLimitedBuffer.EnqueueAsync(msg, CancellationToken.None);
            }
        }
        else
        {
            // No rate limit. Call ActionHandler synchronously
            foreach (var msg in messages)
            {
                var result = await ActionHandlerAsync(msg, cancellationTokenSource.Token);
                // Reports the handler's result on the bucket before the next bucket is processed.
                await msg.ReportProcessedAsync(result);
            }
        }
    }

    /// <summary>
    /// Handles one bucket in two guarded phases and never lets an exception escape. Setup failures
    /// (cancellation, settings, validation) and send failures are both caught into
    /// requestException. The result takes Success from that exception, always has ShouldContinue
    /// true, and carries an EmailSentResult holding the exception, or null on success.
    /// </summary>
    private async Task<MessageServiceProcessingResult<EmailSentResult>> ActionHandlerAsync(EmailsBucket message, CancellationToken token)
    {
        // Declared outside the try so the finally can dispose it whichever phase fails.
        ApplicationDbContext context = null;
        try
        {
            Exception requestException = null;
            SmtpEmailConfig smtpEmailConfig = null;

            try
            {
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    throw new Exception("Cancelled");
                }

                context = MsDbContextFactory.CreateNewApplicationDbContext();
                // Settings are re-read for every bucket, so a change to the server configuration
                // applies from the next email on.
                emailServerConfig = SettingsDatabaseService.FindSettingByName<EmailServerConfig>(context, "EmailServerConfig");

                ValidateEmailConfiguration(emailServerConfig);

                smtpEmailConfig = new SmtpEmailConfig(emailServerConfig.Host, emailServerConfig.Port, emailServerConfig.AuthenticationType, emailServerConfig.Username, emailServerConfig.Password,
                    emailServerConfig.ClientId, emailServerConfig.TenantId, emailServerConfig.ClientSecret,
                    emailServerConfig.EnableSsl, emailServerConfig.RefreshToken);
            }
            catch (Exception exception)
            {
                teleHub?.CountEmailSentFailed();
                requestException = exception;
            }

            // Sending is skipped when setup failed, and the setup exception becomes the result.
            if (requestException == null)
            {
                try
                {
                    // Checked again because cancellation may have been requested while settings
                    // were loading.
                    if (cancellationTokenSource.IsCancellationRequested)
                    {
                        throw new Exception("Cancelled");
                    }

                    // Any type other than feedback or device-related, Common included, goes to the
                    // plain/HTML sender.
                    switch (message.MessageType)
                    {
                        case EmailMessageTypes.EmailFeedBack:
                            await SendUserFeedbackEmailInternalAsync(context, message, smtpEmailConfig);
                            break;

                        case EmailMessageTypes.DevicesRelated:
                            await SendEmailWithTemplateIdInternalAsync(context, message, smtpEmailConfig);
                            break;

                        default:
                            await SendHtmlEmailInternalAsync(message, smtpEmailConfig);
                            break;
                    }
                }
                catch (Exception internalException)
                {
                    teleHub?.CountEmailSentFailed();
                    requestException = internalException;
                    Log.Error(internalException, "Exception thrown while sending email");
                    // Logs a count of one for this bucket.
                    LogRuleSendEmailActionFailure([message]);
                }
            }

            return new MessageServiceProcessingResult<EmailSentResult>()
            {
                Success = requestException == null,
                ErrorMessage = requestException?.Message,
                ShouldContinue = true,
                ActionResult = new EmailSentResult(requestException)
            };
        }
        finally
        {
            context?.Dispose();
        }
    }

    /// <summary>
    /// Builds one message from the bucket's subject, recipients, both bodies and attachments, with
    /// the From address from the cached server settings. Any failure is counted, logged and
    /// rethrown as FailedOperationException with EmailSendingError; ActionHandlerAsync does not
    /// read the true return value.
    /// </summary>
    private async Task<bool> SendHtmlEmailInternalAsync(
        EmailsBucket bucket,
        SmtpEmailConfig smtpEmailConfig)
    {
        try
        {
            EmailMessageBuilder emailMessageBuilder = new EmailMessageBuilder();
            emailMessageBuilder.SetSubject(bucket.Subject);
            emailMessageBuilder.AddRecipients(bucket.Recipients);
            emailMessageBuilder.SetHtmlBody(bucket.HtmlBody);
            emailMessageBuilder.SetTextBody(bucket.PlainBody);
            emailMessageBuilder.AddSender(emailServerConfig.FromAddress);
            emailMessageBuilder.AddAttachments(bucket.AttachmentStreams);
            EmailMessage message = emailMessageBuilder.GetEmailMessage();

            Log.Information("Sending email {Subject}...", bucket.Subject);
            await EmailSender.SendAsync(new[] { message }, smtpEmailConfig);
            teleHub?.CountEmailSent();
            Log.Information("Sent email {Subject}.", bucket.Subject);

            return true;
        }
        catch (Exception exception)
        {
            teleHub?.CountEmailSentFailed();
            var errorMessage = $"Exception happens while sending email {bucket.Subject}, Exception: {exception}";
            Log.Error(errorMessage);
            throw new FailedOperationException(ErrorCode.EmailSendingError, errorMessage);
        }
    }

    /// <summary>
    /// Builds the message from the stored template and sends it; a missing template throws from
    /// GetEmailTemplate.
    /// </summary>
    private async Task SendEmailWithTemplateIdInternalAsync(ApplicationDbContext context, EmailsBucket bucket, SmtpEmailConfig smtpEmailConfig)
    {
        EmailMessage message = await CreateEmailMessageFromTemplateIdAsync(context, bucket.EmailTemplateId, bucket.AffectedDevices, emailServerConfig);
        await EmailSender.SendAsync(new[] { message }, smtpEmailConfig);
        teleHub?.CountEmailSent();
    }

    /// <summary>
    /// Validation runs inside the handler, so a blank form field reaches
    /// SendUserFeedbackEmailSynchronouslyAsync as a failed result, not as an error before
    /// enqueueing.
    /// </summary>
    private async Task SendUserFeedbackEmailInternalAsync(ApplicationDbContext context, EmailsBucket bucket, SmtpEmailConfig smtpEmailConfig)
    {
        ProductInformation connectVersion = GetConnectVersionName(context);

        EmailFeedbackView emailFeedback = bucket.EmailFeedback;
        ValidateUserFeedbackEmailForm(emailFeedback);

        // User-entered fields are HTML-encoded before they go into the HTML body. Version and hash
        // come from license data and are inserted unchanged, and both are empty when product
        // information is null.
        string content =
            $"<b>Name:</b> {System.Net.WebUtility.HtmlEncode(emailFeedback.Name)}<br/><br/>" +
            $"<b>Email:</b> {System.Net.WebUtility.HtmlEncode(emailFeedback.Email)}<br/><br/>" +
            $"<b>Message:</b> {System.Net.WebUtility.HtmlEncode(emailFeedback.Message)}<br/><br/>" +
            $"<b>Connect version:</b> {connectVersion?.ProductVersion}<br/><br/> " +
            $"<b>Commit Hash:</b> {connectVersion?.GitHash}<br/><br/> ";

        string[] recipients = new[] { MSParameterInfo.UserFeedbackEmail };
        EmailMessage emailMessage = new EmailMessage(
            recipients, UserFeedbackEmailSubject, content, null, emailServerConfig.FromAddress,
            emailServerConfig.FromDisplayName, new string[] { });

        Log.Information("Sending User feedback email ...");

        await EmailSender.SendAsync(new[] { emailMessage }, smtpEmailConfig);
        teleHub?.CountEmailSent();
    }

    /// <summary>
    /// Builds the body from the template text, with macros resolved against the first affected
    /// device, plus a trailer naming the rule and all devices. Example: rule "Overheat" with
    /// devices A and B appends "This email was triggered to send from DRATAVO Connect by the rule
    /// "Overheat" for the following devices:\nA, B". With only A the word is "device", and with no
    /// devices nothing is appended.
    /// </summary>
    private async Task<EmailMessage> CreateEmailMessageFromTemplateIdAsync(ApplicationDbContext context, int emailTemplateId, IEnumerable<IDevice> affectedDevices, EmailServerConfig emailServerConfig)
    {
        EmailTemplate emailTemplate = GetEmailTemplate(context, emailTemplateId);

        string body = emailTemplate.TextBody;
        string appendMessage = string.Empty;

        string ruleName = string.Empty;
        if (emailTemplate.Rule != null)
        {
            // The trailing space places the rule text right before "for the following"; with no
            // rule the string stays empty and the sentence still reads.
            ruleName = "by the rule \"" + emailTemplate.Rule.Name + "\" ";
        }

        if (affectedDevices != null && affectedDevices.Count() > 0)
        {
            string allAffectedDeviceNames = string.Join(", ", affectedDevices.Select(d => d.Name));
            const string deviceSingluar = "device";
            const string deviceKeyword = "devices";

            appendMessage =
                $"This email was triggered to send from DRATAVO Connect {ruleName}for the following {(affectedDevices.Count() == 1 ? deviceSingluar : deviceKeyword)}:\n{allAffectedDeviceNames}";
        }

        string[] recipients = emailTemplate.Recipients;

        // Resolve macros in the subject
        if (!string.IsNullOrWhiteSpace(emailTemplate.Subject) && !affectedDevices.IsNullOrEmpty())
        {
            IMacroProbe probe = MacrosService.AnalyzeString(emailTemplate.Subject);
            // The resolved subject is written back onto the loaded template object.
            emailTemplate.Subject = await probe.ResolveMacrosForDeviceAsync(affectedDevices.First().Id, CancellationToken.None);
        }

        // Resolve macros in the body
        if (!string.IsNullOrWhiteSpace(body) && !string.IsNullOrWhiteSpace(appendMessage))
        {
            body += "\n\n";
            IMacroProbe probe = MacrosService.AnalyzeString(body);
            body = await probe.ResolveMacrosForDeviceAsync(affectedDevices.First().Id, CancellationToken.None);
        }

        EmailMessage emailMessage = new EmailMessage(
            recipients, emailTemplate.Subject, body + appendMessage, null, emailServerConfig.FromAddress,
            emailServerConfig.FromDisplayName, new string[] { });

        return emailMessage;
    }

    private void LogRuleSendEmailActionFailure(IEnumerable<EmailsBucket> failedMessages)
    {
        // Logs -1 when given null.
        Log.Error("{Count} Sending Email with Template actions are failed.", failedMessages?.Count() ?? -1);
    }
}
