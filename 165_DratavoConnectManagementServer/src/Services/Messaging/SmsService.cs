using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.RateLimiting;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Dratavo.Connect.RalroFen.SMSClient;
using Dratavo.Connect.Telemetry;
using SMSSentStatus = Dratavo.Connect.ManagementServer.DataStructures.Settings.SMSSentStatus;
using Serilog;


namespace Dratavo.Connect.ManagementServer.Services.Messaging
{
    public class SmsService : ISmsService, IDisposable
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private const string RequestTitle = "SendSms";
        /// <summary>
        /// A single fixed item id shared by every request this service builds. One callback covers
        /// the whole request.
        /// </summary>
        private static IEnumerable<int> ActionResultCallbackItemId = [0];
        private MessagingTeleHub teleHub;
        private RateLimitedBuffer<SmsBucket, SmsSendActionRequest, SmsSentResult> rateLimitedBuffer;
        private CancellationTokenSource cancellationTokenSource = new();

        // Constructor
        public SmsService(IConnectSmsMessagingServiceClient connectSmsMessagingServiceClient,
                          ISMSTemplateDatabaseService smsTemplateDatabaseService, ISettingsDatabaseService settingsDatabaseService, ISMSLimitInfoDatabaseService smsLimitInfoDatabaseService,
                          ILicenseDatabaseService licenseDatabaseService,
                          IMsDbContextFactory msDbContextFactory,
                          IActionScheduler actionScheduler, IActionResultTracker actionResultTracker,
                          IEmailService emailService, ITranslationService translationService, ITelemetryService telemetryService)
        {
            ConnectSmsMessagingServiceClient = connectSmsMessagingServiceClient;
            SMSTemplateDatabaseService = smsTemplateDatabaseService;
            SettingsDatabaseService = settingsDatabaseService;
            SmsLimitInfoDatabaseService = smsLimitInfoDatabaseService;
            LicenseDatabaseService = licenseDatabaseService;
            MsDbContextFactory = msDbContextFactory;
            ActionScheduler = actionScheduler;
            ActionResultTracker = actionResultTracker;
            EmailService = emailService;
            TranslationService = translationService;

            teleHub = telemetryService.GetTelemetryHub<MessagingTeleHub>("Messaging");
            ConfigureRateLimiting(msDbContextFactory, settingsDatabaseService, telemetryService);

            // Registration happens last, after the buffer is configured, because the handler reads
            // rateLimitedBuffer to choose between buffered and inline processing.
            ActionScheduler.RegisterHandler(AddToBufferAsync, RequestTypeIds.SentSmsMessage);
        }

        /// <summary>
        /// Configures the rate limited buffer for bulk SMS sending.
        /// </summary>
        private void ConfigureRateLimiting(
            IMsDbContextFactory msDbContextFactory,
            ISettingsDatabaseService settingsDatabaseService,
            ITelemetryService telemetryService)
        {
            using ApplicationDbContext context = msDbContextFactory.CreateNewApplicationDbContext();
            RateLimitingConfig settings = settingsDatabaseService.FindSettingByName<RateLimitingConfig>(context, "RateLimitingConfig");
            RateLimitedBufferOptions smsOptions = settings?.Sms;

            // A missing Sms section or one with IsEnabled false leaves rateLimitedBuffer null.
            // AddToBufferAsync then processes each message inline instead.
            if (smsOptions is not { IsEnabled: true })
            {
                return;
            }

            SmsRateLimitingTeleHub rateLimitingTeleHub = telemetryService.GetTelemetryHub<SmsRateLimitingTeleHub>("SmsRateLimiting");
            rateLimitedBuffer = new RateLimitedBuffer<SmsBucket, SmsSendActionRequest, SmsSentResult>(
                smsOptions,
                ActionHandlerAsync,
                rateLimitingTeleHub);

            rateLimitedBuffer.Start();
        }

        private IConnectSmsMessagingServiceClient ConnectSmsMessagingServiceClient { get; }

        private ISMSTemplateDatabaseService SMSTemplateDatabaseService { get; }

        private ISettingsDatabaseService SettingsDatabaseService { get; }
        private ISMSLimitInfoDatabaseService SmsLimitInfoDatabaseService { get; }

        private ILicenseDatabaseService LicenseDatabaseService { get; }

        private IMsDbContextFactory MsDbContextFactory { get; }

        private IActionScheduler ActionScheduler { get; }

        private IActionResultTracker ActionResultTracker { get; }

        private IEmailService EmailService { get; }

        private ITranslationService TranslationService { get; }

        public void Dispose()
        {
            // Cancels the token used for inline processing. The source itself is not disposed
            // here.
            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Queue an SMS for sending and wait until the sending result is reported.
        /// </summary>
        /// <param name="recipientsPhoneNumbers">An array of phone numbers to which SMS is to be sent.</param>
        /// <param name="smsText">The text body of the SMS.</param>
        /// <returns><see cref="SMSSentStatus"/> of the operation.</returns>
        public async Task<SMSSentStatus> SendSmsSynchronouslyAsync(string[] recipientsPhoneNumbers, string smsText)
        {
            TaskCompletionSource<SMSSentStatus> taskCompletionSource = new(TaskCreationOptions.None);
            var actionResultCallback = ActionResultCallback.Create(
                ActionResultCallbackItemId,
                async (callback, resultContext) =>
                {
                    try
                    {
                        // Intermediate reports are ignored. The task is completed only once, on
                        // the final report.
                        if (resultContext.Final)
                        {
                            resultContext.Results.TryGet(out SmsSentResult result);
                            if (resultContext.Success)
                            {
                                // A success report without an SmsSentResult counts as SmsSentOk.
                                taskCompletionSource.SetResult(result?.SmsSentStatus ?? SMSSentStatus.SendAttempted);
                            }
                            else
                            {
                                // Failures surface as an exception from the awaited task. A
                                // missing result is replaced by an exception carrying the report's
                                // description.
                                taskCompletionSource.SetException(result?.Exception ?? new Exception(resultContext.Description));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        teleHub?.CountSmsSentFailed();
                        // If SetResult or SetException above already completed the task, this call
                        // throws again from within the callback.
                        taskCompletionSource.SetException(ex);
                    }
                });
            var request = SmsSendActionRequest.BuildCommonActionRequest(ActionResultCallbackItemId, recipientsPhoneNumbers, smsText, RequestTitle, actionResultCallback);
            await ActionScheduler.EnqueueAsync(request);

            // This waits with no timeout. It returns only when the scheduler delivers a final
            // report.
            return await taskCompletionSource.Task;
        }

        /// <summary>
        /// Queue an SMS for sending.
        /// Do not wait for the SMS to be sent.
        /// </summary>
        /// <param name="recipientsPhoneNumbers">An array of phone numbers to which SMS is to be sent.</param>
        /// <param name="smsText">The text body of the SMS.</param>
        public async Task SendSmsAsync(string[] recipientsPhoneNumbers, string smsText)
        {
            var request = SmsSendActionRequest.BuildCommonActionRequest(ActionResultCallbackItemId, recipientsPhoneNumbers, smsText, RequestTitle, null);
            await ActionScheduler.EnqueueAsync(request);
        }

        /// <summary>
        /// Queue an SMS based on an SMS template for the devices a rule has affected.
        /// </summary>
        /// <param name="smsTemplateId">An identifier used to retrieve the SMSTemplate entity.</param>
        /// <param name="affectedDevices">List of devices that a rule has affected.</param>
        /// <param name="actionResultCallback">Where to deliver the result of the message</param>
        public async Task SendDevicesRelatedSmsAsync(int smsTemplateId, IList<IDevice> affectedDevices, ActionResultCallback actionResultCallback)
        {
            if (affectedDevices == null)
            {
                // A null list is replaced with an empty one, so the devices-related text simply
                // omits the device count.
                affectedDevices = Array.Empty<IDevice>(); // Empty list
            }

            var request = SmsSendActionRequest.BuildDevicesRelatedActionRequest(smsTemplateId, affectedDevices, RequestTitle, actionResultCallback);
            await ActionScheduler.EnqueueAsync(request);
        }

        /// <summary>
        /// Create SMS template entity from rule's input.
        /// Rule's condition input name is hard-coded.
        /// Intended for RuleConfigurationService.SaveRuleAsync() method.
        /// </summary>
        /// <param name="context">Database context.</param>
        /// <param name="action">Rule's condition action view.</param>
        /// <returns><see cref="SMSTemplate"/>Saved SMS template.</returns>
        /// <exception cref="InvalidArgumentException">Thrown when rule's input parsing failed.</exception>
        public SMSTemplate CreateSmsTemplate(ApplicationDbContext context, ConditionActionView action)
        {
            if (action.Inputs == null)
            {
                // Missing inputs are replaced with an empty dictionary, so the recipients lookup
                // below throws the no-recipients error instead of a null reference.
                action.Inputs = new Dictionary<string, InputView>();
            }

            string[] recipients = GetSmsRecipients(action.Inputs);
            string smsBody = GetSmsbody(action.Inputs);
            return SMSTemplateDatabaseService.AddSMSTemplate(context, recipients, smsBody, null);
        }

        /// <summary>
        /// Update sms templates with a rule ID.
        /// Used to assign a previously created sms templates with a rule ID.
        /// This should only be called after a rule entity has been created.
        /// </summary>
        /// <param name="templates">A list of sms templates to which you want to assign a rule</param>
        /// <param name="ruleId">Id of rule that peruses the templates.</param>
        public void UpdateSmsTemplatesRuleId(ApplicationDbContext context, List<SMSTemplate> templates, int ruleId)
        {
            foreach (SMSTemplate template in templates)
            {
                SMSTemplateDatabaseService.UpdateSMSTemplateRuleId(context, template, ruleId);
            }
        }

        /// <summary>
        /// Delete sms templates with a rule ID.
        /// Used to delete sms templates with a rule ID.
        /// This should only be called after a rule entity has been deleted.
        /// </summary>
        /// <param name="ruleIds">rule ids to which you want to delete sms templates</param>
        public void DeleteSmsTemplatesRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds)
        {
            SMSTemplateDatabaseService.DeleteByRuleIds(context, ruleIds);
        }

        public bool IsSMSConfigEnabled(ApplicationDbContext context)
        {
            SMSConfig smsConfig = SettingsDatabaseService.FindSettingByName<SMSConfig>(context, "SMSConfig");

            return smsConfig != null && smsConfig.Enabled;
        }

        /// <summary>
        /// Get the SMSTemplate object from the database.
        /// </summary>
        /// <param name="smsTemplateId">An identifier used to retrieve the desired SMSTemplate entity.</param>
        /// <returns>Returns the SMSTemplate object we want to send.</returns>
        public SMSTemplate GetSmsTemplate(ApplicationDbContext context, int smsTemplateId)
        {
            SMSTemplate smsTemplate = SMSTemplateDatabaseService.GetById(context, smsTemplateId);
            if (smsTemplate == null)
            {
                string errorMessage = $"Not found SMS template with id {smsTemplateId}";
                Log.Error(errorMessage);
                throw new EntityNotFoundException(ErrorCode.NotFoundSMSTemplate, "smsTemplateId", errorMessage);
            }

            return smsTemplate;
        }

        /// <summary>
        /// Perform two SMS configuration validation.
        /// Validate if the SMS configuration exists.
        /// (If not exist, smsConfig will be null.)
        /// Validate if the SMS configuration enabled.
        /// </summary>
        /// <param name="smsConfig">SMS configuration.</param>
        /// <exception cref="InvalidArgumentException">Occurs when the SMS configuration is null or not enabled.</exception>
        private void ValidateSMSConfiguration(SMSConfig smsConfig)
        {
            if (smsConfig == null)
            {
                string errorMessage = "Cannot send SMS. Null configuration.";
                Log.Error(errorMessage);
                throw new InvalidArgumentException(ErrorCode.NotFoundSMSConfigSetting, nameof(smsConfig), errorMessage);
            }

            if (!smsConfig.Enabled)
            {
                string errorMessage = "Cannot send SMS. SMS is disabled.";
                Log.Error(errorMessage);
                throw new InvalidArgumentException(ErrorCode.SMSSendingSMSConfigDisabledError, nameof(smsConfig), errorMessage);
            }
        }

        /// <summary>
        /// Get the recipients' phone numbers from the rule's input (from action).
        /// </summary>
        /// <param name="inputs">Rule's input from action.</param>
        /// <returns>An array of phone numbers.</returns>
        /// <exception cref="InvalidArgumentException">Thrown when no recipients phone numbers were provided.</exception>
        private string[] GetSmsRecipients(IDictionary<string, InputView> inputs)
        {
            if (inputs.TryGetValue("Recipients' Phone Numbers", out InputView phoneNumbers))
            {
                // Only the first value is used. Numbers are separated by ';' with no trimming, so
                // "a;;b" yields an empty entry.
                if (phoneNumbers.Values.FirstOrDefault()?.Length > 0)
                {
                    return phoneNumbers.Values.FirstOrDefault()?.Split(';');
                }
            }

            string errorMessage = $"No recipient phone number is provided for Send SMS action";
            Log.Error(errorMessage);
            throw new InvalidArgumentException(ErrorCode.NullSmsPhoneNumber, nameof(GlobalConstants.PhoneNumbersKey), errorMessage);
        }

        /// <summary>
        /// Get the body of the text from the rule's input (from action).
        /// </summary>
        /// <param name="inputs">Rule's input from action.</param>
        /// <returns>SMS body.</returns>
        private string GetSmsbody(IDictionary<string, InputView> inputs)
        {
            if (inputs.TryGetValue("Text", out InputView textBody))
            {
                // A missing Text input gives a null body. The template then relies on the default
                // rule and device text when sent.
                return textBody.Values.FirstOrDefault();
            }

            return null;
        }

        private async Task<(int, bool)> GetAndUpdateSmsLimit(ApplicationDbContext context, int recipientCount)
        {
            SMSLimitModel smsLimitModel = null;
            // The counter is read and written back through the given context without any lock
            // shown here. Two batches handled at the same time could both read the same value.
            SmsLimitInfo smsLimit = await SmsLimitInfoDatabaseService.GetSmsLimitAsync(context).ConfigureAwait(false);
            try
            {
                smsLimitModel = JsonSerializer.Deserialize<SMSLimitModel>(smsLimit.SmsLimitJsonInfo, JsonSerializerUtilities.DefaultOptions);
            }
            catch (Exception ex)
            {
                teleHub?.CountSmsSentFailed();
                Log.Error(ex, "Could not read the SMS Limit Info from db with exception. SMS limit info being reset to max limit and user cannot send anymore sms for the day {DateTimeOffset}", DateTimeOffset.UtcNow);
                // If the stored JSON cannot be read, the counter is written as already at the cap
                // for today. Sending then stops for the rest of the UTC day instead of running
                // with an unknown count. When the recipient count is positive the alert flag comes
                // back true, so the administrator is emailed.
                return await UpdateSmsLimit(context, recipientCount, DateTimeOffset.UtcNow, GlobalConstants.MaxSmsLimit).ConfigureAwait(false);
            }

            return await UpdateSmsLimit(context, recipientCount, smsLimitModel.LastSentDate, smsLimitModel.Counter, smsLimitModel.EmailAlertSent).ConfigureAwait(false);
        }

        private async Task<(int, bool)> UpdateSmsLimit(ApplicationDbContext context, int recipientCount, DateTimeOffset lastSentDate,
                                            int currentSmsCounter = 0, bool currentEmailAlertSentStatus = false)
        {
            // Whole calendar days in UTC between now and the last stored send, so the counter
            // resets at UTC midnight rather than 24 hours after the last send. A send at 23:59 and
            // one at 00:01 count as different days.
            int timeDifferenceInDays = DateTimeOffset.UtcNow.Date.Subtract(lastSentDate.Date).Days;
            // The alert flag is set only when the stored counter reached the cap, so on the same
            // day this short-circuits and no counter write happens. The returned MaxSmsLimit as
            // the initial counter makes the first recipient's index exceed the cap in the send
            // loop, and the false flag keeps a second alert email from going out.
            if (timeDifferenceInDays == 0 && currentEmailAlertSentStatus)
            {
                return (GlobalConstants.MaxSmsLimit, false);
            }

            int initialCounterValue = 0;

            // If all SMS are not processed on the same day, we need to add this counter on top of counter in batch 2
            if (timeDifferenceInDays == 0)
            {
                // Only a same-day counter carries over. A stored date from any earlier day starts
                // the count again from zero.
                initialCounterValue = currentSmsCounter;
            }

            // The stored counter is clamped to the cap, so it never exceeds MaxSmsLimit even for a
            // large batch. Example with a cap of 100: counter 95 plus 10 recipients stores 100 and
            // sets the alert flag, while the loop sends indices 96 to 100 and stops at 101.
            int counterValueToBeUpdatedInDb = Math.Min(recipientCount + initialCounterValue, GlobalConstants.MaxSmsLimit);
            // The alert is due exactly when this batch brings the counter to the cap. Because
            // later same-day calls return early above, this becomes true at most once per UTC day.
            bool emailAlertStatusToBeUpdatedInDb = counterValueToBeUpdatedInDb == GlobalConstants.MaxSmsLimit;

            SMSLimitModel updatedSmsLimitModel = new()
            {
                Counter = counterValueToBeUpdatedInDb,
                LastSentDate = DateTimeOffset.UtcNow,
                EmailAlertSent = emailAlertStatusToBeUpdatedInDb
            };
            Log.Information("Sms Limit value being updated in db with Counter = {SmsCounterToBeUpdatedInDb}, LastSentDate = {DateTimeOffset}, EmailAlertSent = {EmailAlertStatusToBeUpdatedInDb}",
                            counterValueToBeUpdatedInDb, updatedSmsLimitModel.LastSentDate, emailAlertStatusToBeUpdatedInDb);

            SmsLimitInfo updatedSmsLimitInfoModel = new()
            {
                SmsLimitJsonInfo = JsonSerializer.Serialize(updatedSmsLimitModel, JsonSerializerUtilities.DefaultOptions),
            };

            await SmsLimitInfoDatabaseService.UpdateSmsLimitAsync(context, updatedSmsLimitInfoModel).ConfigureAwait(false);

            // This returns the counter from before the batch, not the updated one, because the
            // send loop numbers each recipient from this value upward to decide where the cap cuts
            // off.
            return (initialCounterValue, emailAlertStatusToBeUpdatedInDb);
        }

        /// <summary>
        /// Adds messages to buffer for rate-limited processing.
        /// </summary>
        /// <param name="messages">The SMS messages to enqueue.</param>
        private async Task AddToBufferAsync(IEnumerable<SmsBucket> messages)
        {
            if (rateLimitedBuffer != null)
            {
                foreach (SmsBucket message in messages)
                {
                    await rateLimitedBuffer.EnqueueAsync(message);
                }
            }
            else
            {
                foreach (SmsBucket message in messages)
                {
                    // Inline path: each message is sent and reported one after another in the
                    // scheduler's call, using the service-wide cancellation token.
                    MessageServiceProcessingResult<SmsSentResult> result = await ActionHandlerAsync(message, cancellationTokenSource.Token);
                    await message.ReportProcessedAsync(result);
                }
            }
        }

        /// <summary>
        /// Action handler for processing boxed SMS requests.
        /// Executes the SMS sending operation and calculates the boolean result from the status.
        /// </summary>
        private async Task<MessageServiceProcessingResult<SmsSentResult>> ActionHandlerAsync(SmsBucket bucket, CancellationToken cancellationToken)
        {
            ApplicationDbContext context = null;
            MessageServiceProcessingResult<SmsSentResult> apiCallResult = null;
            try
            {
                Exception configurationException = null;
                SMSConfig smsConfig = null;
                try
                {
                    // Each bucket gets its own context, disposed in the outer finally, because the
                    // handler can run on the buffer's background work rather than the request that
                    // queued it.
                    context = MsDbContextFactory.CreateNewApplicationDbContext();
                    smsConfig = SettingsDatabaseService.FindSettingByName<SMSConfig>(context, "SMSConfig");
                    ValidateSMSConfiguration(smsConfig);
                }
                catch (Exception ex)
                {
                    // Configuration failures are not thrown. They become a SmsNotSent result, so
                    // the caller's callback is still completed.
                    teleHub?.CountSmsSentFailed();
                    configurationException = ex;
                }

                bool sendEmailAlert = false;
                SmsSentResult smsSentResult = null;
                try
                {
                    if (configurationException != null)
                    {
                        smsSentResult = new SmsSentResult(SMSSentStatus.Exception, false, exception: configurationException);
                    }
                    else
                    {
                        switch (bucket.MessageType)
                        {
                            case SmsMessageTypes.DevicesRelated:
                                smsSentResult = await SendSmsInternalAsync(context, bucket.SmsTemplateId, bucket.AffectedDevices);
                                break;

                            default:
                                smsSentResult = await SendSmsInternalAsync(context, bucket.RecipientsPhoneNumbers, bucket.SmsText);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    teleHub?.CountSmsSentFailed();
                    smsSentResult = new SmsSentResult(SMSSentStatus.Exception, false, exception: ex);
                }
                finally
                {
                    // The alert decision is taken from the result whatever branch produced it,
                    // including the MaxSmsLimitReached path.
                    sendEmailAlert |= smsSentResult?.EmailAlertRequired == true;

                    // Exactly one of the paths above assigns smsSentResult, either through the
                    // configuration failure, the send, or the catch, so it is not null here.
                    bool success = smsSentResult.SmsSentStatus == SMSSentStatus.SendAttempted;
                    // For configuration or unexpected failures the exception text is reported.
                    // Otherwise the result's own description is used, such as the limit-reached or
                    // license message.
                    string errorMessage = smsSentResult.SmsSentStatus == SMSSentStatus.Exception && smsSentResult.Exception != null
                        ? smsSentResult.Exception.Message : smsSentResult.Description;

                    apiCallResult = new()
                    {
                        ActionResult = smsSentResult,
                        Success = success,
                        ErrorMessage = errorMessage,
                        ShouldContinue = true,
                    };
                }

                if (sendEmailAlert)
                {
                    // The email is sent after the result is built but while the context is still
                    // alive, and before disposal in the outer finally. An exception thrown here
                    // is logged and counted, so the result is still returned.
                    try
                    {
                        await SendEmailForMaxSmsLimitAsync(smsConfig);
                    }
                    catch (Exception ex)
                    {
                        teleHub?.CountSmsSentFailed();
                        Log.Error(ex, "Could not send the email alert for reaching the max SMS limit");
                    }
                }
            }
            finally
            {
                context?.Dispose();
            }

            return apiCallResult;
        }

        /// <summary>
        /// Take an array of phone numbers and send SMS via ConnectSmsMessagingServiceClient.
        /// Intended for SendSmsSynchronouslyAsync() and SendSmsAsync() methods.
        /// </summary>
        /// <param name="recipientsPhoneNumbers">An array of phone numbers to which to send.</param>
        /// <param name="smsText">An SMS body text to be sent.</param>
        /// <returns><see cref="SmsSentResult"/> describing the outcome of the sending.</returns>
        private async Task<SmsSentResult> SendSmsInternalAsync(ApplicationDbContext context, ReadOnlyMemory<string> recipientsPhoneNumbers, string smsText)
        {
            (int initialCounterValue, bool sendEmailAlert) = await GetAndUpdateSmsLimit(context, recipientsPhoneNumbers.Length).ConfigureAwait(false);

            ProductInformation productInfo = LicenseDatabaseService.GetProductInformation(context);
            string installationId = productInfo.InstallationId;
            string productVersion = productInfo.ProductVersion;

            License license = LicenseDatabaseService.GetEnabledLicenseInfo(context);
            // Without an enabled license no message is sent and no alert flag is carried, even if
            // this batch reached the cap.
            if (license == null)
            {
                string message = $"No enabled license found, so we can't send SMS messages";
                Log.Error(message);
                return new SmsSentResult(SMSSentStatus.InvalidLicense, false, message);
            }

            var registrationCode = license.Key;

            for (int i = 1; i <= recipientsPhoneNumbers.Length; i++)
            {
                // One-based position of this recipient in today's count. Recipients past the cap
                // are not sent, and the ones before them have already gone out.
                int smsIndex = i + initialCounterValue;

                if (smsIndex > GlobalConstants.MaxSmsLimit)
                {
                    string errorMessage = $"Sms max limit {GlobalConstants.MaxSmsLimit} reached for the day {DateTimeOffset.UtcNow}. Cannot send anymore SMS";
                    Log.Error(errorMessage);
                    // The batch ends here as MaxSmsLimitReached, which the caller reports as not
                    // successful. The alert flag is passed along so the email still goes out for
                    // the batch that hit the cap.
                    return new SmsSentResult(SMSSentStatus.MaxLimitError, sendEmailAlert, errorMessage);
                }

                var (isSuccess, message) = await ConnectSmsMessagingServiceClient.SendSmsMessageAsync(
                    installationId,
                    registrationCode,
                    productVersion,
                    recipientsPhoneNumbers.Span[i - 1],
                    smsText);

                // A failed send to one number is only counted and logged, and the loop goes on to
                // the remaining numbers. The batch still ends as SmsSentOk, and the daily counter
                // was already charged for every recipient before sending.
                if (isSuccess)
                {
                    teleHub?.CountSmsSent();
                    Log.Information("Sending SMS #{I} out of {Length}. {ResponseMessage}", i, recipientsPhoneNumbers.Length, message);
                }
                else
                {
                    teleHub?.CountSmsSentFailed();
                    Log.Error("Failed to send SMS #{I} out of {Length}. {ResponseMessage}", i, recipientsPhoneNumbers.Length, message);
                }
            }

            return new SmsSentResult(SMSSentStatus.SendAttempted, sendEmailAlert);
        }

        /// <summary>
        /// Takes an identifier used to retrieve a template and a list of devices.
        /// Then build the SMS text from the template and send it to the template's recipients.
        /// Intended for SendDevicesRelatedSmsAsync() method.
        /// </summary>
        /// <param name="smsTemplateId">An identifier used to retrieve the SMSTemplate entity.</param>
        /// <param name="affectedDevices">List of devices that a rule has affected.</param>
        /// <returns><see cref="SmsSentResult"/> of the sent sms request.</returns>
        private async Task<SmsSentResult> SendSmsInternalAsync(ApplicationDbContext context, int smsTemplateId, IEnumerable<IDevice> affectedDevices)
        {
            SMSTemplate smsTemplate = GetSmsTemplate(context, smsTemplateId);
            string smsText = smsTemplate.TextBody;

            string defaultSmsText = string.Empty;
            if (smsTemplate.Rule != null)
            {
                // The default text is built only when the template is attached to a rule. Device
                // count is appended even without one.
                defaultSmsText = $"Sent by DRATAVO Connect's rule \"{smsTemplate.Rule.Name}.\"";
            }

            if (affectedDevices != null && affectedDevices.Any())
            {
                defaultSmsText = $"{defaultSmsText} {affectedDevices.Count()} device(s) are affected.";
            }

            // The blank-line separator is added only when both parts have content. Otherwise the
            // result is whichever part is present, possibly empty.
            if (!string.IsNullOrWhiteSpace(smsText) && !string.IsNullOrWhiteSpace(defaultSmsText))
            {
                smsText = $"{smsText} \n\n";
            }

            var text = smsText + defaultSmsText;
            return await SendSmsInternalAsync(context, smsTemplate.Recipients, text);
        }

        private async Task SendEmailForMaxSmsLimitAsync(SMSConfig smsConfig)
        {
            teleHub?.CountSmsEmailsNotificationsSent();
            TranslationService.TryGetTranslatedValue("MaxSmsAlertSubject", out string subject);

            TranslationService.TryGetTranslatedValue("MaxSmsAlertBody", out string body, [GlobalConstants.MaxSmsLimit.ToString()]);

            // A missing recipient address is logged and counted as a failure without throwing. The
            // limit stays marked as alerted for the day, so no retry happens.
            if (smsConfig == null || string.IsNullOrWhiteSpace(smsConfig.SmsLimitEmailRecipient))
            {
                var errorMessage = "Cannot send email for max SMS alert as email id is not configured for sending email";
                Log.Error(errorMessage);
                teleHub?.CountSmsSentFailed();
                return;
            }

            if (string.IsNullOrWhiteSpace(subject) || string.IsNullOrWhiteSpace(body))
            {
                var errorMessage = "Cannot send email for max SMS alert as email subject and body could not be found";
                Log.Error(errorMessage);
                teleHub?.CountSmsSentFailed();
                return;
            }

            Log.Information("Email alert being sent on {DateTimeOffset} for reaching the max SMS limit {MaxSmsLimit} for the day",
                            DateTimeOffset.UtcNow, GlobalConstants.MaxSmsLimit);

            string[] toEmailAddresses = [smsConfig.SmsLimitEmailRecipient];
            await EmailService.SendEmailSynchronouslyAsync(toEmailAddresses, subject, body, new Dictionary<string, Stream>());
        }
    }
}
