/*
 * Sends email through an injected sender, using the SMTP settings stored under the name
 * "EmailServerConfig", and manages email templates for rule actions. SendEmail and SendHtmlEmail
 * await the sender directly. Template-based sends build the message at once and put it on a
 * concurrent queue. A long-running loop started by StartSendingEmailTask drains that queue every
 * SendEmailDelay milliseconds into one batched send, until Close cancels it. User feedback mail is
 * sent without awaiting: a timer races the send, and a browser notification reports whichever
 * finished first. The emailServerConfig field is shared state: each send path reloads it, and the
 * queue loop reuses whatever was loaded last.
 */
using System.Collections.Concurrent;
using System.Reflection;
using log4net;
using NSwag.Generation;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Email;
using Dratavo.IoT.Email.DataStructures;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Entities.Event;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Services.Communication;
using Dratavo.IoT.ManagementServer.Services.Database;
using Dratavo.IoT.ManagementServer.Services.Database.Licensing;
using Dratavo.IoT.ManagementServer.Services.Macros;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Services;

public class EmailService : IEmailService
{
    private const string UserFeedbackEmailSubject = "User Feedback";
    /// <summary>
    /// Pause in milliseconds before each check of the queue. Because it is public and static, one
    /// value applies to every instance, and a change takes effect at the next wait.
    /// </summary>
    public static int SendEmailDelay = 2_000;

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Timer of the most recent feedback send, set to null once either the send or the timeout
    /// wins. The send continuations treat null as meaning the outcome was already reported.
    /// </summary>
    private System.Timers.Timer? userFeedbackEmailSendTimer;
    /// <summary>
    /// One source per instance; Close cancels it, and the queue loop checks it before each pass.
    /// </summary>
    private readonly CancellationTokenSource cancellationTokenSource;

    /// <summary>
    /// Filled by SendEmailWithTemplateId from any caller's thread and drained only by
    /// SendEmailInQueueAsync.
    /// </summary>
    private readonly ConcurrentQueue<EmailActionTemplate> emailActionTemplateQueue = new();
    /// <summary>
    /// Last configuration loaded by any send path. SendEmailInQueueAsync reads it without
    /// reloading, which works because SendEmailWithTemplateId loads it before queuing an item.
    /// </summary>
    private EmailServerConfig? emailServerConfig;

    public EmailService(
        ISettingsDatabaseService settingsDatabaseService,
        IEmailTemplateDatabaseService emailTemplateDatabaseService,
        IEmailSender emailSender,
        IBrowserNotificationService browserNotificationService,
        ILicenseDatabaseService licenseDatabaseService,
        IMsDbContextFactory msDbContextFactory,
        IMacrosService macrosService)
    {
        SettingsDatabaseService = settingsDatabaseService;
        EmailTemplateDatabaseService = emailTemplateDatabaseService;
        EmailSender = emailSender;
        BrowserNotificationService = browserNotificationService;
        LicenseDatabaseService = licenseDatabaseService;
        MsDbContextFactory = msDbContextFactory;
        MacrosService = macrosService;

        cancellationTokenSource = new CancellationTokenSource();
    }

    private ISettingsDatabaseService SettingsDatabaseService { get; }
    private IEmailTemplateDatabaseService EmailTemplateDatabaseService { get; }

    private IMacrosService MacrosService { get; }

    private IBrowserNotificationService BrowserNotificationService { get; }

    private IEmailSender EmailSender { get; }

    private ILicenseDatabaseService LicenseDatabaseService { get; }

    private IMsDbContextFactory MsDbContextFactory { get; }

    /// <summary>
    /// Runs the queue loop on a dedicated long-running task; queued template emails go out only
    /// after this has been called. The token only keeps the task from starting if it is already
    /// cancelled; stopping a running loop relies on the loop's own check.
    /// </summary>
    public void StartSendingEmailTask() =>
        Task.Factory.StartNew(
            SendEmailInQueueAsync,
            TaskCreationOptions.LongRunning,
            cancellationTokenSource.Token
        );

    /// <summary>
    /// Only requests cancellation. The loop notices after its current delay and send have finished,
    /// so up to SendEmailDelay (2,000 ms by default) plus the send time can pass before it stops.
    /// </summary>
    public void Close()
    {
        cancellationTokenSource.Cancel();
    }

    /// <summary>
    /// Plain-text form that passes a null HTML body to SendHtmlEmail.
    /// </summary>
    public Task<bool> SendEmail(ApplicationDbContext context, string[] recipients, string subject, string body,
        Dictionary<string, Stream>? attachmentStreams)
    {
        return SendHtmlEmail(context, recipients, subject, body, null, attachmentStreams);
    }

    /// <summary>
    /// Sends immediately and awaits the sender. A missing or disabled configuration throws
    /// InvalidArgumentException before the try block. Any failure while building or sending is
    /// logged and rethrown as FailedOperationException, so the method either returns true or
    /// throws, never returning false.
    /// </summary>
    public async Task<bool> SendHtmlEmail(ApplicationDbContext context, string[] recipients, string subject,
        string plainBody, string? htmlBody, Dictionary<string, Stream>? attachmentStreams)
    {
        emailServerConfig = SettingsDatabaseService.FindSettingByName<EmailServerConfig>(
            context,
            "EmailServerConfig"
        );

        ValidateEmailConfiguration(emailServerConfig);

        try
        {
            var emailMessageBuilder = new EmailMessageBuilder();
            emailMessageBuilder.SetSubject(subject);
            emailMessageBuilder.AddRecipients(recipients);
            emailMessageBuilder.SetHtmlBody(htmlBody);
            emailMessageBuilder.SetTextBody(plainBody);
            // The null-forgiving operator relies on ValidateEmailConfiguration having thrown when
            // the setting is null.
            emailMessageBuilder.AddSender(emailServerConfig!.FromAddress);
            emailMessageBuilder.AddAttachments(attachmentStreams);
            var emailMessage = emailMessageBuilder.GetEmailMessage();

            var config = new SmtpEmailConfig(
                emailServerConfig.Host,
                emailServerConfig.Port,
                emailServerConfig.AuthenticationType,
                emailServerConfig.Username,
                emailServerConfig.Password,
                emailServerConfig.ClientId,
                emailServerConfig.TenantId,
                emailServerConfig.ClientSecret,
                emailServerConfig.EnableSsl
            );

            Log.Info($"Sending email {subject}...");
            await EmailSender.SendAsync(new List<EmailMessage> { emailMessage }, config);
            Log.Info($"Sent email {subject}.");
            return true;
        }
        catch (Exception e)
        {
            var errorMessage = $"Exception happens while sending email {subject}, Exception: {e}";
            Log.Error(errorMessage);
            throw new FailedOperationException(ErrorCode.FailedToSendUnknownEmail, errorMessage);
        }
    }

    /// <summary>
    /// Builds the message now, with macros resolved, but only queues it. Configuration and template
    /// lookup errors throw here, while send errors surface later only as log entries from the queue
    /// loop.
    /// </summary>
    public async Task SendEmailWithTemplateId(ApplicationDbContext context, int emailTemplateId,
        IList<IDevice>? affectedDevices, string actionName)
    {
        emailServerConfig = SettingsDatabaseService.FindSettingByName<EmailServerConfig>(
            context,
            "EmailServerConfig"
        );

        ValidateEmailConfiguration(emailServerConfig);

        var emailMessage = await CreateEmailMessageFromTemplateId(context, emailTemplateId, affectedDevices,
            emailServerConfig!);

        var emailActionTemplate = new EmailActionTemplate
        {
            emailMessage = emailMessage,
            affectedDevices = affectedDevices,
            actionName = actionName
        };

        emailActionTemplateQueue.Enqueue(emailActionTemplate);
    }

    /// <summary>
    /// Inputs defaults to an empty map, so an action with no inputs fails with the
    /// missing-recipients error rather than a null reference. Recipients and subject are required
    /// and the body is optional; the template is stored with null as its last argument.
    /// </summary>
    public EmailTemplate CreateEmailTemplate(ApplicationDbContext context, ConditionActionView action)
    {
        action.Inputs ??= new Dictionary<string, InputView>();
        var emailRecipients = GetEmailRecipients(action.Inputs);
        var emailSubject = GetEmailSubject(action.Inputs);
        var emailBody = GetEmailbody(action.Inputs);

        return EmailTemplateDatabaseService.AddEmailTemplate(
            context,
            emailRecipients,
            emailSubject,
            emailBody,
            null
        );
    }

    public void UpdateEmailTemplatesRuleId(ApplicationDbContext context, List<EmailTemplate> templates,
        int ruleId)
    {
        foreach (var emailTemplate in templates)
        {
            EmailTemplateDatabaseService.UpdateEmailTemplateRuleId(context, emailTemplate, ruleId);
        }
    }

    public void DeleteEmailTemplateByRuleId(ApplicationDbContext context, int ruleId) =>
        EmailTemplateDatabaseService.DeleteByRuleId(context, ruleId);

    /// <summary>
    /// Throws EntityNotFoundException instead of returning null, so callers can use the result
    /// directly.
    /// </summary>
    public EmailTemplate GetEmailTemplate(ApplicationDbContext context, int emailTemplateId)
    {
        var emailTemplate = EmailTemplateDatabaseService.GetById(context, emailTemplateId);
        if (emailTemplate == null)
        {
            var message = $"Not found Email template with id {emailTemplateId}";
            Log.Error(message);
            throw new EntityNotFoundException(
                ErrorCode.EmailTemplateIdNotFound,
                nameof(emailTemplateId),
                message
            );
        }

        return emailTemplate;
    }

    /// <summary>
    /// Returns as soon as sending starts, and the outcome reaches the user only as a browser
    /// notification. A missing To address or a blank form field throws before anything is sent.
    /// </summary>
    public void SendUserFeedbackEmail(ApplicationDbContext context, int userId, EmailFeedbackView emailFeedback)
    {
        // Example: EmailTimeoutSeconds of 30 gives 30,000 ms, while 0 or a negative value falls
        // back to 60,000 ms below.
        var timeoutMilliseconds = MSParameterInfo.EmailTimeoutSeconds * 1000;
        var connectVersionName = GetConnectVersionName(context);

        if (timeoutMilliseconds <= 0)
        {
            timeoutMilliseconds = 60000;
        }

        if (string.IsNullOrWhiteSpace(MSParameterInfo.UserFeedbackEmail))
        {
            throw new InvalidArgumentException(
                ErrorCode.InvalidUserFeedbackEmailFormat,
                "UserFeedbackEmail",
                "User feedback email's To address was not configured properly"
            );
        }

        ValidateUserFeedbackEmailForm(emailFeedback);

        // Form fields are placed into the HTML body as given. The version and commit hash are
        // blank when no product information is found.
        var body = $"<b>Name:</b> {emailFeedback.Name}<br/><br/>" +
                   $"<b>Email:</b> {emailFeedback.Email}<br/><br/>" +
                   $"<b>Message:</b> {emailFeedback.Message}<br/><br/>" +
                   $"<b>Connect version:</b> {connectVersionName?.ProductVersion}<br/><br/> " +
                   $"<b>Commit Hash:</b> {connectVersionName?.GitHash}<br/><br/> ";

        emailServerConfig = SettingsDatabaseService.FindSettingByName<EmailServerConfig>(context, "EmailServerConfig");
        ValidateEmailConfiguration(emailServerConfig);

        var config = new SmtpEmailConfig(
            emailServerConfig!.Host,
            emailServerConfig.Port,
            emailServerConfig.AuthenticationType,
            emailServerConfig.Username,
            emailServerConfig.Password,
            emailServerConfig.ClientId,
            emailServerConfig.TenantId,
            emailServerConfig.ClientSecret,
            emailServerConfig.EnableSsl
        );

        var userFeedbackEmail = new EmailMessage(
            new[] { MSParameterInfo.UserFeedbackEmail },
            UserFeedbackEmailSubject,
            body,
            null,
            emailServerConfig.FromAddress,
            emailServerConfig.FromDisplayName
        );

        Log.Info("Sending User feedback email ...");
        // The timer starts before the send, so a send that hangs still produces a failure notice.
        // If the timer fires first, it clears the field and reports a timeout, and the
        // continuation that runs later finds null and stays silent. If the send ends first, its
        // continuation clears the timer so it never fires.
        userFeedbackEmailSendTimer = new System.Timers.Timer(timeoutMilliseconds);
        userFeedbackEmailSendTimer.Elapsed +=
            (sender, args) => UserFeedbackEmailSendTimeoutExpired(userId);
        userFeedbackEmailSendTimer.Start();
        var sendEmailTask = EmailSender.SendAsync(new List<EmailMessage> { userFeedbackEmail }, config);
        sendEmailTask.ContinueWith(
            t =>
            {
                if (userFeedbackEmailSendTimer == null)
                {
                    return;
                }
                CleanEmailSendTimer();
                Log.Info("Sent User feedback email.");
                BrowserNotificationService.SendSimpleNotificationToUser(BrowserNotificationType.UserFeedbackEmailSent, userId);
            },
            TaskContinuationOptions.OnlyOnRanToCompletion
        );

        // Runs only when the send task faults and reports the message of the first inner
        // exception. A cancelled send triggers neither continuation, leaving the timer to report.
        sendEmailTask.ContinueWith(
            t =>
            {
                if (userFeedbackEmailSendTimer == null)
                {
                    return;
                }
                CleanEmailSendTimer();
                var message = $"Exception happened while sending user feedback email, Exception: {t?.Exception?.InnerExceptions[0].Message}";
                Log.Error(message);
                BrowserNotificationService.SendSimpleErrorNotificationToUser(
                    BrowserNotificationType.UserFeedbackEmailFailed,
                    userId,
                    ErrorCode.UserFeedbackEmailSendingError,
                    message
                );
            },
            TaskContinuationOptions.OnlyOnFaulted
        );
    }

    /// <summary>
    /// Returns true only when the setting exists and is enabled. Unlike the send paths, it neither
    /// throws nor changes emailServerConfig.
    /// </summary>
    public bool IsEmailConfigEnabled(ApplicationDbContext context)
    {
        var emailConfig = SettingsDatabaseService.FindSettingByName<EmailServerConfig>(
            context,
            "EmailServerConfig"
        );

        if (emailConfig is not null && emailConfig.Enabled)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Takes the first value of the Recipients input and splits it on ';', so "a;b" gives two
    /// recipients and "a;" gives "a" plus an empty entry. A missing key or an empty first value
    /// throws.
    /// </summary>
    private string[] GetEmailRecipients(IDictionary<string, InputView> inputs)
    {
        if (inputs.TryGetValue("Recipients", out var recipients))
        {
            if (recipients.Values.FirstOrDefault()?.Length > 0)
            {
                return recipients.Values.FirstOrDefault()!.Split(';');
            }
        }

        var message = $"No recipient is provided for Send Email action";
        Log.Error(message);
        throw new InvalidArgumentException(ErrorCode.InvalidActionInputValue, "RecipientsKey", message);
    }

    /// <summary>
    /// Follows the same rule as the recipients: the first value must be non-empty, otherwise
    /// InvalidArgumentException is thrown.
    /// </summary>
    private string GetEmailSubject(IDictionary<string, InputView> inputs)
    {
        if (inputs.TryGetValue("Subject", out var subject))
        {
            if (subject.Values.FirstOrDefault()?.Length > 0)
            {
                return subject.Values.FirstOrDefault()!;
            }
        }
        
        var message = $"No Subject is provided for Send Email action";
        Log.Error(message);
        throw new InvalidArgumentException(ErrorCode.InvalidActionInputValue, "SubjectKey", message);
    }

    /// <summary>
    /// Optional field: a missing Body key yields null instead of throwing.
    /// </summary>
    private string? GetEmailbody(IDictionary<string, InputView> inputs)
    {
        if (inputs.TryGetValue("Body", out var body))
        {
            return body.Values.FirstOrDefault()!;
        }

        return null;
    }

    /// <summary>
    /// The null-conditional calls let this run even when the timer is already gone, which happens
    /// when both the timeout and a continuation reach it.
    /// </summary>
    private void CleanEmailSendTimer()
    {
        userFeedbackEmailSendTimer?.Stop();
        userFeedbackEmailSendTimer?.Close();
        userFeedbackEmailSendTimer = null;
    }

    /// <summary>
    /// Elapsed handler, raised on a thread-pool thread, so it can run at the same time as a send
    /// continuation.
    /// </summary>
    private void UserFeedbackEmailSendTimeoutExpired(int userId)
    {
        CleanEmailSendTimer();

        var message = "Fail to send user feedback due to timeout";
        Log.Error(message);
        BrowserNotificationService.SendSimpleErrorNotificationToUser(
            BrowserNotificationType.UserFeedbackEmailFailed,
            userId,
            ErrorCode.UserFeedbackEmailSendingTimeout,
            message
        );
    }

    private ProductInformation? GetConnectVersionName(ApplicationDbContext context)
    {
        return LicenseDatabaseService.GetProductInformation(context);
    }

    /// <summary>
    /// Separates a missing setting from a disabled one, giving each its own error code.
    /// </summary>
    private static void ValidateEmailConfiguration(EmailServerConfig? emailServerConfig)
    {
        if (emailServerConfig is null)
        {
            var message = "Cannot send email without email server configuration.";
            Log.Error(message);
            throw new InvalidArgumentException(ErrorCode.InvalidEmailServerConfiguration, "emailServerConfig",
                message);
        }

        if (!emailServerConfig.Enabled)
        {
            var message = "Cannot send email when email server is disabled. ";
            Log.Error(message);
            throw new InvalidArgumentException(ErrorCode.EmailServerConfigurationIsNotEnabled, "emailServerConfig",
                message);
        }
    }

    private static void ValidateUserFeedbackEmailForm(EmailFeedbackView emailFeedback)
    {
        if (string.IsNullOrWhiteSpace(emailFeedback.Name) ||
            string.IsNullOrWhiteSpace(emailFeedback.Email) ||
            string.IsNullOrWhiteSpace(emailFeedback.Message))
        {
            throw new InvalidArgumentException(
                ErrorCode.UserFeedbackEmailFormFieldsMissing,
                "One of the fields in the user feedback form were missed"
            );
        }
    }

    /// <summary>
    /// Each pass waits SendEmailDelay, then drains everything queued so far into one batch and
    /// sends it in a single call with the last loaded configuration; an empty queue skips the send.
    /// An exception is logged along with the batch's templates. The finally block clears both
    /// lists, so a failed batch is not retried and the next pass starts empty. The unused parameter
    /// matches the StartNew overload that passes a state object.
    /// </summary>
    private async Task SendEmailInQueueAsync(object? ignore)
    {
        var emailActionTemplateList = new List<EmailActionTemplate>();
        var emailMessages = new List<EmailMessage>();

        while (!cancellationTokenSource.Token.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(SendEmailDelay).ConfigureAwait(false);
                if (emailActionTemplateQueue.IsEmpty)
                {
                    continue;
                }
                Log.Debug($"emailActionTemplateQueue Count: {emailActionTemplateQueue.Count}");
                // Items enqueued while the queue is being drained join the same batch, and a
                // failed TryDequeue ends the drain early.
                while (!emailActionTemplateQueue.IsEmpty)
                {
                    if (!emailActionTemplateQueue.TryDequeue(out var emailActionTemplate))
                    {
                        break;
                    }

                    emailActionTemplateList.Add(emailActionTemplate);
                    emailMessages.Add(emailActionTemplate.emailMessage!);
                }

                var smtpEmailConfig = new SmtpEmailConfig(
                    emailServerConfig!.Host,
                    emailServerConfig.Port,
                    emailServerConfig.AuthenticationType,
                    emailServerConfig.Username,
                    emailServerConfig.Password,
                    emailServerConfig.ClientId,
                    emailServerConfig.TenantId,
                    emailServerConfig.ClientSecret,
                    emailServerConfig.EnableSsl
                );

                await EmailSender.SendAsync(emailMessages, smtpEmailConfig).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error($"Exception happens while sending email, Exception: {e}");
                LogRuleSendEmailActionFailure(emailActionTemplateList);
            }
            finally
            {
                emailActionTemplateList.Clear();
                emailMessages.Clear();
            }
        }
    }


    /// <summary>
    /// Loads the template, throwing if it is missing. Only when devices are given does it build a
    /// trailer and resolve macros against the first device. The trailer names the rule in quotes
    /// when the template has one, then lists the device names separated by ", ", using "device" for
    /// a count of one and "devices" otherwise.
    /// </summary>
    private async Task<EmailMessage> CreateEmailMessageFromTemplateId(ApplicationDbContext context, int emailTemplateId,
        IList<IDevice>? affectedDevices, EmailServerConfig emailServerConfig)
    {
        var emailTemplate = GetEmailTemplate(context, emailTemplateId);

        var body = emailTemplate.TextBody;

        var appendMessage = string.Empty;

        var ruleMessage = string.Empty;
        if (emailTemplate.Rule != null)
        {
            ruleMessage = $"by the rule \"{emailTemplate.Rule.Name}\" ";
        }

        if (affectedDevices != null && affectedDevices.Count > 0)
        {
            var deviceNames = string.Join(", ", affectedDevices.Select(d => d.Name));
            appendMessage =
                $"This email was triggered to send from DRATAVO Connect {ruleMessage}for the following {(affectedDevices.Count == 1 ? "device" : "devices")}:\n{deviceNames}";
        }

        if (!string.IsNullOrWhiteSpace(emailTemplate.Subject) && !affectedDevices.IsNullOrEmpty())
        {
            // Writes the resolved subject back onto the loaded template object.
            emailTemplate.Subject = await MacrosService.AnalyzeString(emailTemplate.Subject)
                .ResolveMacrosForDeviceAsync(affectedDevices![0].Id, CancellationToken.None);
        }

        // Body macros are resolved only when a trailer exists, which means devices were given, and
        // the added blank line separates the text from the trailer. With no devices the body is
        // sent unchanged, and with a blank body the trailer alone is sent.
        if (!string.IsNullOrWhiteSpace(body) && !string.IsNullOrWhiteSpace(appendMessage))
        {
            body += $"\n\n";
            body = await MacrosService.AnalyzeString(body)
                .ResolveMacrosForDeviceAsync(affectedDevices![0].Id, CancellationToken.None);
        }

        return new EmailMessage(
            emailTemplate.Recipients,
            emailTemplate.Subject,
            body + appendMessage,
            null,
            emailServerConfig.FromAddress,
            emailServerConfig.FromDisplayName
        );
    }


    /// <summary>
    /// Logs only the number of failed template actions.
    /// </summary>
    private void LogRuleSendEmailActionFailure(IList<EmailActionTemplate> failedEmailActionTemplates)
    {
        Log.Error(
            $"{failedEmailActionTemplates.Count()} Sending Email with Template actions are failed.");
        foreach (var failedEmailActionTemplate in failedEmailActionTemplates)
        {
            var devices = failedEmailActionTemplate.affectedDevices;
            if (devices == null)
            {
                continue;
            }

            var deviceNames = devices.Select(d => d.Name).ToArray();
        }
    }

    /// <summary>
    /// Queue item holding the built message plus the devices and action name it was created for,
    /// kept so that a failed batch can be reported per action.
    /// </summary>
    private class EmailActionTemplate
    {
        public EmailMessage? emailMessage;
        public IList<IDevice>? affectedDevices;
        public string? actionName;
    }
}
