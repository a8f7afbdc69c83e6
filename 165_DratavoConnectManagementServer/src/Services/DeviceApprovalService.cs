/*
 * Approves devices for enrollment in two ways. The explicit request fails as a whole if the
 * license device limit would be exceeded. The enrollment-rule path approves devices one at a time
 * until the limit is hit and reports a result per device. Both paths write the approval into the
 * device cache, set default stored property values, apply group mappings, run the OnDeviceEnrolled
 * rules for each device with its type and parent types, and finally raise the private enrolled
 * event to registered listeners. When remaining license capacity falls to a configured threshold,
 * notifications go out over browser, SMS, email and Slack.
 */
using System.Reflection;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Dratavo.Connect.SemanticEngine.Parser;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Services
{
    /// <inheritdoc />
    public class DeviceApprovalService : IDeviceApprovalService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
        private ICheckinUtilityService CheckinUtilityService;
        private ITranslationService TranslationService;
        /// <summary>
        /// Held only by SetDevicesAsApprovedForEnrollmentRule, so two enrollment-rule batches
        /// cannot both read the same approved count and together pass the limit;
        /// ApproveDevicesAsync does not take it.
        /// </summary>
        private object approvalCountLock = new object();

        /// <inheritdoc />
        public DeviceApprovalService(IDevicesDatabaseService devicesDatabaseService,
            ILicenseDatabaseService licenseDatabaseService,
            ISemanticEngineService semanticEngineService,
            IActionCreationService actionCreationService,
            ICheckinUtilityService checkinUtilityService,
            ISettingsService settingsService,
            IBrowserNotificationService browserNotificationService,
            ISmsService smsService,
            IEmailService emailService,
            ITranslationService translationService,
            ISlackService slackService,
            ICacheManager cacheManager,
            IRulesService2 rulesService2,
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            IDevicesService devicesService,
            IAuditLoggingService auditLoggingService,
            IUserRolesFilteringHelper userRolesFilteringHelper,
            IGroupMappingsService groupMappingsService,
            IStoredPropertyService storedPropertyService)
        {
            DevicesDatabaseService = devicesDatabaseService;
            LicenseDatabaseService = licenseDatabaseService;
            SemanticEngineService = semanticEngineService;
            ActionCreationService = actionCreationService;
            CheckinUtilityService = checkinUtilityService;
            SettingsService = settingsService;
            BrowserNotificationService = browserNotificationService;
            SmsService = smsService;
            EmailService = emailService;
            TranslationService = translationService;
            SlackService = slackService;
            CacheManager = cacheManager;
            RulesService2 = rulesService2;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            DevicesService = devicesService;
            AuditLoggingService = auditLoggingService;
            UserRolesFilteringHelper = userRolesFilteringHelper;
            GroupMappingsService = groupMappingsService;
            StoredPropertyService = storedPropertyService;
        }

        /// <inheritdoc />
        public void Init(
            IDeviceActionFiringService deviceActionFiringService)
        {
            // Supplied here rather than in the constructor, which is why the property has a
            // setter; it stays null until Init is called.
            DeviceActionFiringService = deviceActionFiringService;
        }

        /// <summary>
        /// Raised at the end of both approval methods with the context and the ids approved in that
        /// call; listeners are added and removed through the Register/UnRegister methods.
        /// </summary>
        private event DeviceEnrolledHandler OnDeviceEnrolled;

        private ISmsService SmsService { get; }
        private IEmailService EmailService { get; }
        private IBrowserNotificationService BrowserNotificationService { get; }
        private ISettingsService SettingsService { get; }
        private IDeviceActionFiringService DeviceActionFiringService { get; set; }
        private IActionCreationService ActionCreationService { get; }
        private ISemanticEngineService SemanticEngineService { get; }
        private IDevicesDatabaseService DevicesDatabaseService { get; }
        private ILicenseDatabaseService LicenseDatabaseService { get; }
        private ISlackService SlackService { get; }
        private IAuditLoggingService AuditLoggingService { get; }
        private ICacheManager CacheManager { get; }
        private IRulesService2 RulesService2 { get; }
        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
        private IDevicesService DevicesService { get; }
        private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }
        private IGroupMappingsService GroupMappingsService { get; }
        private IStoredPropertyService StoredPropertyService { get; set; }

        /// <inheritdoc />
        public void RegisterDeviceEnrolledListener(DeviceEnrolledHandler handler)
        {
            OnDeviceEnrolled += handler;
        }

        /// <inheritdoc />
        public void UnRegisterDeviceEnrolledListener(DeviceEnrolledHandler handler)
        {
            // Removing a handler that was never added leaves the event unchanged, per C# delegate
            // removal.
            OnDeviceEnrolled -= handler;
        }

        /// <inheritdoc />
        public async Task ApproveDevicesAsync(ApplicationDbContext context, IEnumerable<int>? deviceIds)
        {
            // A null argument throws; otherwise the sequence is materialized once so it can be
            // counted and iterated without re-enumeration.
            var deviceIdList = deviceIds?.ToList() ?? throw new InvalidArgumentException(ErrorCode.InvalidArgument, nameof(deviceIds));
            // An empty request returns before the license lookup, any cache change, any rule run
            // or the event.
            if (deviceIdList.Count == 0)
            {
                //noop
                return;
            }

            var cacheManagerDevice = CacheManager.GetCacheManagerDevice();

            var license = LicenseDatabaseService.GetEnabledLicenseInfo(context);

            // The projected count adds only requested devices whose type is licensed to the
            // devices already approved and not deleted. For example, with a limit of 100 and 95
            // approved, a request with 5 licensed devices gives 100 and passes, but 6 gives 101
            // and throws.
            var currentlyApprovedDevicesCount = cacheManagerDevice.GetApprovedAndNotDeletedDevicesCount();
            var licensedDeviceOnlyIdList = deviceIdList.Count(x => cacheManagerDevice.IsLicensedDeviceType(cacheManagerDevice.GetDeviceTypeId(x)));
            var newApprovedDevicesCount = currentlyApprovedDevicesCount + licensedDeviceOnlyIdList;
            // The limit check happens before SetDevicesAsApprovedAsync, so when the limit is
            // reached nothing has been changed yet.
            if (newApprovedDevicesCount > license.DeviceLimit)
            {
                throw new InvalidStateException(ErrorCode.LicenseDeviceLimitReached, "Device limit reached.");
            }

            // Throws EntityNotFoundException for an unknown id or InvalidStateException for a
            // device that is already approved and not deleted, which ends the whole request.
            var approvedDevices = (await SetDevicesAsApprovedAsync(deviceIdList)).ToList();

            AuditLoggingService.DevicesEnrolled(approvedDevices);

            // Threshold notifications are considered only when the request contained at least one
            // licensed device, and they use the projected count rather than a fresh read from the
            // cache.
            if (licensedDeviceOnlyIdList > 0)
            {
                await HandleLicenseThresholdNotification(context, license, newApprovedDevicesCount).ConfigureAwait(false);
            }

            // The returned list is the de-duplicated set, so ToDictionary sees each device once.
            var deviceDeviceTypeMap = approvedDevices.ToDictionary(x => x, x => cacheManagerDevice.GetDeviceTypeId(x));
            StoredPropertyService.SetDefaultPropertyValues(deviceDeviceTypeMap);

            // Group mappings wait for the check-in action. The callback runs per action result and
            // forces the mapping only for the device of a final result, unlike the enrollment-rule
            // path, which maps immediately.
            if (approvedDevices.Any())
            {
                var actionResultCallback = ActionResultCallback.Create(approvedDevices, (_, actionResultContext) =>
                {
                    if (actionResultContext.Final)
                    {
                        GroupMappingsService.ExecuteGroupMappingDeviceForced(actionResultContext.AssociatedId);
                    }
                    return Task.CompletedTask;
                });
                await CheckinUtilityService.CreateCheckinActionAndTriggerAsync(approvedDevices, actionResultCallback);
            }

            foreach (var deviceId in approvedDevices)
            {
                // Each device gets its own rule run. eventDeviceTypeIds holds only the device's
                // own type, while deviceTypeId also gets the parent types, so rules defined on an
                // ancestor type match as well. The runs are awaited one after another.
                var deviceType = deviceDeviceTypeMap[deviceId];
                var runRuleRequest = new RuleFilters
                {
                    eventId = EnrollmentRuleTriggerType.OnDeviceEnrolled.ToString(),
                    eventDeviceTypeIds = { deviceType },
                    deviceIds = new List<int> { deviceId },
                    deviceTypeId = { deviceType },
                    initiator = new RuleRunInitiator(RunRuleReason.DeviceApproved)
                };
                runRuleRequest.deviceTypeId.AddRange(DeviceTypesInMemoryService.GetParentTypeIds(deviceType));
                await RulesService2.RunRulesAsync(runRuleRequest);
            }

            // Listeners receive the de-duplicated ids. They are invoked synchronously and not
            // awaited, after all rule runs have finished.
            OnDeviceEnrolled?.Invoke(context, approvedDevices);
        }

        /// <inheritdoc />
        public async Task<(IDictionary<int, bool> approvalResults, bool deviceLimitReached)> ApproveDevicesForEnrollmentRule(ApplicationDbContext context, IEnumerable<IDevice?> devices)
        {
            // Returns each requested id mapped to whether it was approved in this call, plus a
            // flag telling whether the approved count has reached the license limit after this
            // batch.
            var deviceLimitReached = false;
            var devicesIdsToApprove = devices.Select(d => d.Id).ToList();
            var license = LicenseDatabaseService.GetEnabledLicenseInfo(context);

            // Ids that are already approved and not deleted, or that arrive once the limit is
            // full, map to false. Only the ids mapped to true continue to property defaults, group
            // mappings, rules and the event.
            var approvalResults = SetDevicesAsApprovedForEnrollmentRule(context, devicesIdsToApprove, license.DeviceLimit).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            var approvedDeviceList = approvalResults.Where(x => x.Value).Select(x => x.Key).ToList();

            var cacheManagerDevice = CacheManager.GetCacheManagerDevice();
            // Read after the batch was applied, so this count includes the devices just approved.
            var currentlyApproved = cacheManagerDevice.GetApprovedAndNotDeletedDevicesCount();

            // Here the flag and the notification depend on the limit being reached, not on the
            // remaining-capacity threshold alone. For example, with a limit of 100, 99 already
            // approved and 3 devices requested, the first device is approved and the other two map
            // to false. The count becomes 100, which is at or over the limit, so the flag is set.
            if (currentlyApproved >= license.DeviceLimit)
            {
                // The notification is sent only if at least one device approved in this batch is
                // of a licensed type, and it receives the current count.
                if (approvedDeviceList.Count(x => cacheManagerDevice.IsLicensedDeviceType(cacheManagerDevice.GetDeviceTypeId(x))) > 0)
                {
                    await HandleLicenseThresholdNotification(context, license, currentlyApproved).ConfigureAwait(false);
                }
                deviceLimitReached = true;
                Log.Warning("Currently Approved device count ({CurrentlyApproved}) reached licensed device limit ({LicenseDeviceLimit})", currentlyApproved, license.DeviceLimit);
            }

            var deviceDeviceTypeMap = approvedDeviceList.ToDictionary(x => x, x => cacheManagerDevice.GetDeviceTypeId(x));
            StoredPropertyService.SetDefaultPropertyValues(deviceDeviceTypeMap);

            // Mappings are forced directly for the approved devices, with no check-in action or
            // callback in between.
            GroupMappingsService.ExecuteGroupMappingDeviceForced(approvedDeviceList);

            foreach (var deviceId in approvedDeviceList)
            {
                var deviceType = deviceDeviceTypeMap[deviceId];
                var runRuleRequest = new RuleFilters
                {
                    eventId = EnrollmentRuleTriggerType.OnDeviceEnrolled.ToString(),
                    eventDeviceTypeIds = { deviceType },
                    deviceIds = new List<int> { deviceId },
                    deviceTypeId = { deviceType },
                    initiator = new RuleRunInitiator(RunRuleReason.DeviceApproved)
                };
                runRuleRequest.deviceTypeId.AddRange(DeviceTypesInMemoryService.GetParentTypeIds(deviceType));
                await RulesService2.RunRulesAsync(runRuleRequest);
            }

            // Only devices approved in this call are passed to listeners, which may be an empty
            // list.
            OnDeviceEnrolled?.Invoke(context, approvedDeviceList);

            return (approvalResults, deviceLimitReached);
        }

        private async Task<IEnumerable<int>> SetDevicesAsApprovedAsync(IEnumerable<int> deviceIds)
        {
            // Duplicates are removed here, so a device listed twice is validated and updated once.
            var deviceIdSet = deviceIds.ToHashSet();
            var cacheManagerDevice = CacheManager.GetCacheManagerDevice();

            // Every id is checked for existence before any state changes, so an unknown id throws
            // with the cache untouched.
            foreach (var deviceId in deviceIdSet)
            {
                // Ensure deviceId exists
                if (!cacheManagerDevice.GetDeviceExists(deviceId))
                {
                    throw new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceId, $"Invalid device id '{deviceId}'");
                }
            }

            // One timestamp is taken for the whole batch and used both as the approval date and as
            // the last connection check time.
            var approvedDate = DateTimeOffset.UtcNow;
            var contextUserId = UserRolesFilteringHelper.ContextUserId;
            foreach (var deviceId in deviceIdSet)
            {
                // A deleted device that was approved before may be approved again. The update
                // below clears its Deleted flag.
                if (cacheManagerDevice.GetApproved(deviceId) && !cacheManagerDevice.GetDeleted(deviceId))
                {
                    // Throw if device is already approved unless the device is deleted (Undelete case)
                    throw new InvalidStateException(ErrorCode.DeviceApprovalAlreadyApprovedError);
                }
                cacheManagerDevice.UpdateDeviceState(
                    deviceId,
                    null,
                    new()
                    {
                        Approved = true,
                        ApprovalDate = approvedDate,
                        Deleted = false,
                        LastConnectionCheckTime = approvedDate
                    },
                    contextUserId
                );
            }
            // Awaited before returning, so the sync has completed before the caller writes audit
            // entries and sends notifications.
            await CacheManager.SyncToDBNowBlockingAsync();
            // The de-duplicated set is returned, so a device listed twice is handled once.
            return deviceIdSet;
        }

        /// <summary>
        /// Approves devices one at a time under approvalCountLock and stops granting approvals once
        /// the approved count reaches the limit passed in. It only updates the cache and does not
        /// await a database sync.
        /// </summary>
        private IDictionary<int, bool> SetDevicesAsApprovedForEnrollmentRule(ApplicationDbContext context,
            List<int> devicesIdsToApprove,
            int DeviceLimitFromLicense)
        {
            lock (approvalCountLock)
            {
                // Dictionary.Add throws ArgumentException if the same id appears twice in the
                // input list.
                var approvalDictionary = new Dictionary<int, bool>(devicesIdsToApprove.Count);

                var cacheManagerDevice = CacheManager.GetCacheManagerDevice();
                var contextUserId = UserRolesFilteringHelper.ContextUserId;
                foreach (var deviceId in devicesIdsToApprove)
                {
                    if (cacheManagerDevice.GetApproved(deviceId) && !cacheManagerDevice.GetDeleted(deviceId))
                    {
                        approvalDictionary.Add(deviceId, false);
                        continue;
                    }

                    // The count is read again for each device because every approval raises it. It
                    // counts all approved and not deleted devices, whatever their type, unlike the
                    // licensed-only projection in ApproveDevicesAsync.
                    if (cacheManagerDevice.GetApprovedAndNotDeletedDevicesCount() >= DeviceLimitFromLicense)
                    {
                        approvalDictionary.Add(deviceId, false);
                        continue;
                    }

                    // Each device gets its own UtcNow approval time. LastConnectionCheckTime is
                    // not set on this path.
                    cacheManagerDevice.UpdateDeviceState(
                        deviceId,
                        null,
                        new()
                        {
                            Approved = true,
                            Deleted = false,
                            ApprovalDate = DateTimeOffset.UtcNow,
                        },
                        contextUserId
                    );

                    approvalDictionary.Add(deviceId, true);
                }

                return approvalDictionary;
            }
        }

        /// <summary>
        /// Sends license-threshold messages on each channel listed in the notification settings,
        /// but only when the settings exist, are enabled, and the remaining capacity is at or below
        /// the configured threshold.
        /// </summary>
        private async Task HandleLicenseThresholdNotification(ApplicationDbContext context, License licenseInfo, int approvedDeviceCount)
        {
            var licenseNotificationConfigView = SettingsService.GetLicenseNotificationConfig(context);
            if (licenseNotificationConfigView is null || !licenseNotificationConfigView.Enabled)
            {
                return;
            }

            Log.Information("License notification check with threshold value {DevicesRemainingThreshold} and approved devices count remaining {LicenseInfoDeviceLimit}",
                licenseNotificationConfigView.DevicesRemainingThreshold, licenseInfo.DeviceLimit - approvedDeviceCount);

            // Remaining capacity is DeviceLimit minus approvedDeviceCount. For example, with a
            // limit of 100 and a threshold of 10, a count of 92 leaves 8 and a message is sent,
            // while a count of 85 leaves 15 and the method returns.
            if (licenseInfo.DeviceLimit - approvedDeviceCount > licenseNotificationConfigView.DevicesRemainingThreshold)
            {
                return;
            }

            var notificationActions = licenseNotificationConfigView.LicenseNotificationTypeEnums;

            if (notificationActions == null)
            {
                return;
            }

            // browser
            if (notificationActions.Contains(LicenseNotificationTypeEnum.Alert))
            {
                Log.Debug("Alert license notification being sent");
                // This call is not wrapped in a try block, so an exception from it reaches the
                // caller and skips the SMS, email and Slack channels.
                BrowserNotificationService.SendLicenseThresholdBreachNotification(
                    licenseThreshold: BrowserNotificationType.LicenseNotificationThreshold,
                    totalLicenseLimit: licenseInfo.DeviceLimit,
                    thresholdCount: licenseNotificationConfigView.DevicesRemainingThreshold,
                    approvedDeviceCount: approvedDeviceCount);
            }

            // sms
            if (notificationActions.Contains(LicenseNotificationTypeEnum.Sms))
            {
                try
                {
                    Log.Debug("Sms license notification being sent");
                    // The template arguments are the threshold followed by the remaining count.
                    // The same pair is used for every translated string below.
                    TranslationService.TryGetTranslatedValue(GlobalConstants.LicenseThresholdSmsString, out var smsMessage,
                        new List<string>()
                        {
                            licenseNotificationConfigView.DevicesRemainingThreshold.ToString(),
                            (licenseInfo.DeviceLimit - approvedDeviceCount).ToString()
                        });
                    await SmsService.SendSmsAsync(licenseNotificationConfigView.SmsRecipientNumbers, smsMessage).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // The failure is logged and swallowed so that the remaining channels still run
                    // and the approval itself does not fail.
                    Log.Error(e, "Could not send sms for license notification with Threshold with exception");
                }
            }

            // email
            if (notificationActions.Contains(LicenseNotificationTypeEnum.Mail))
            {
                try
                {
                    Log.Debug("Email license notification being sent");
                    TranslationService.TryGetTranslatedValue(GlobalConstants.LicenseThresholdEmailSubjectString,
                        out var subject,
                        new List<string>()
                        {
                            licenseNotificationConfigView.DevicesRemainingThreshold.ToString(),
                            (licenseInfo.DeviceLimit - approvedDeviceCount).ToString()
                        });
                    TranslationService.TryGetTranslatedValue(GlobalConstants.LicenseThresholdEmailBodyString,
                        out var body,
                        new List<string>()
                        {
                            licenseNotificationConfigView.DevicesRemainingThreshold.ToString(),
                            (licenseInfo.DeviceLimit - approvedDeviceCount).ToString()
                        });
                    // The email is sent with an empty attachment dictionary.
                    await EmailService.SendEmailSynchronouslyAsync(licenseNotificationConfigView.EmailRecipients, subject, body, new Dictionary<string, Stream>()).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Could not send mail for license notification with Threshold with exception");
                }
            }

            // slack
            if (notificationActions.Contains(LicenseNotificationTypeEnum.Slack))
            {
                try
                {
                    Log.Debug("Slack license notification being sent");
                    TranslationService.TryGetTranslatedValue(GlobalConstants.LicenseThresholdSlackSubjectString,
                        out var subject,
                        new List<string>()
                        {
                            licenseNotificationConfigView.DevicesRemainingThreshold.ToString(),
                            (licenseInfo.DeviceLimit - approvedDeviceCount).ToString()
                        });
                    TranslationService.TryGetTranslatedValue(GlobalConstants.LicenseThresholdSlackBodyString,
                        out var body,
                        new List<string>()
                        {
                            licenseNotificationConfigView.DevicesRemainingThreshold.ToString(),
                            (licenseInfo.DeviceLimit - approvedDeviceCount).ToString()
                        });

                    // Slack receives a single message with the translated subject and body
                    // separated by a newline.
                    var message = $"{subject}\n{body}";
                    await SlackService.PostMessageSynchronouslyAsync(licenseNotificationConfigView.SlackChannel, message, null).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Could not post Slack message for license notification with Threshold with exception");
                }
            }
        }
    }
}
