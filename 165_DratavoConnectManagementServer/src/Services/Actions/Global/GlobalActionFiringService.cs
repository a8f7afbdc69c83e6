/*
 * Queues global device actions with an action scheduler and runs them later, one request at a
 * time, in ActionSchedulerHandlerAsync. The public Execute methods only wrap their arguments in a
 * GlobalActionFiringActionRequest and enqueue it, and Init registers the handler for four request
 * type ids. The handler resolves the action's display name and builds a per-request id tracker
 * over every device id. It wraps the caller's callback with two helpers, then dispatches by action
 * id to the cached switch (ids looked up in the device cache) or the database-backed switch. Each
 * action method marks devices processed, forgets them after reporting a failure, or forgets them
 * before handing the callback to another service. The handler's finally block then sends a success
 * callback for each processed id and a failure callback for each id left unprocessed.
 */
using Serilog;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Dto;
using Dratavo.Connect.ManagementServer.Services.GoogleCloud;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using Dratavo.Connect.ManagementServer.Services.LogicDistribution;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Services.UiNotifications;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Extensions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global
{
    /// <summary>
    /// Holds no per-request state; everything that varies between requests travels in the request
    /// object, the tracker and the wrapped callback, so one instance can serve every queued
    /// request.
    /// </summary>
    public class GlobalActionFiringService : IGlobalActionFiringService
    {
        /// <summary>
        /// Static logger tagged with the declaring type, found by reflection once at type
        /// initialization, so every entry carries this class as its source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public GlobalActionFiringService(IDevicesService devicesService, IXsightTicketService xsightTicketService,
            IDeviceApprovalService deviceApprovalService, IDeviceGroupService deviceGroupService, IDeviceTypesInMemoryService deviceTypesInMemoryService,
            IProfileAndStateParserService profileAndStateParserService, IEmailService emailService, ISmsService smsService, IMacrosService macrosService,
            ITranslationService translationService, IBrowserNotificationService browserNotificationService, ICertificateActionFiringService certificateActionFiringService,
            IRulesService2 rulesService2, ISlackService slackService, ICacheManager cacheManager, IAuditLoggingService auditLoggingService,
            IActionScheduler actionScheduler, IActionResultTracker actionResultTracker, IMsDbContextFactory msDbContextFactory, IGroupMappingsService groupMappingsService,
            IGlobalActionService globalActionService, IGoogleCloudPubSubEventService googleCloudPubSubEventService)
        {
            DevicesService = devicesService;
            XsightTicketService = xsightTicketService;
            DeviceApprovalService = deviceApprovalService;
            DeviceGroupService = deviceGroupService;

            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            ProfileAndStateParserService = profileAndStateParserService;
            EmailService = emailService;
            SMSService = smsService;
            MacrosService = macrosService;
            TranslationService = translationService;
            BrowserNotificationService = browserNotificationService;
            CertificateActionFiringService = certificateActionFiringService;
            RulesService2 = rulesService2;
            SlackService = slackService;
            CacheManager = cacheManager;
            AuditLoggingService = auditLoggingService;
            ActionScheduler = actionScheduler;
            ActionResultTracker = actionResultTracker;
            MsDbContextFactory = msDbContextFactory;
            GroupMappingsService = groupMappingsService;
            GlobalActionService = globalActionService;
            GoogleCloudPubSubEventService = googleCloudPubSubEventService;

            // Both helpers are built once per service instance, and the notification helper keeps
            // the device cache manager fetched here instead of asking for it on each request.
            ActionBrowserNotificationHelper = new ActionBrowserNotificationHelper(
                BrowserNotificationService,
                CacheManager.GetCacheManagerDevice(),
                GlobalActionService
            );
            GlobalActionDeviceLastContactedTimeHelper = new GlobalActionDeviceLastContactTimeHelper(CacheManager);
        }

        private IDevicesService DevicesService { get; }

        private IXsightTicketService XsightTicketService { get; }

        private IDeviceApprovalService DeviceApprovalService { get; }

        private IDeviceGroupService DeviceGroupService { get; }

        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

        private IProfileAndStateParserService ProfileAndStateParserService { get; }

        private IEmailService EmailService { get; }

        private ISmsService SMSService { get; }

        private IMacrosService MacrosService { get; }

        private ITranslationService TranslationService { get; }

        private IBrowserNotificationService BrowserNotificationService { get; }

        private ICertificateActionFiringService CertificateActionFiringService { get; }

        private IRulesService2 RulesService2 { get; }

        private ISlackService SlackService { get; }

        private IAuditLoggingService AuditLoggingService { get; }

        private ICacheManager CacheManager { get; }

        private IActionScheduler ActionScheduler { get; }

        private IActionResultTracker ActionResultTracker { get; }

        private IMsDbContextFactory MsDbContextFactory { get; }

        private IGroupMappingsService GroupMappingsService { get; }

        private IGlobalActionService GlobalActionService { get; }

        private IGoogleCloudPubSubEventService GoogleCloudPubSubEventService { get; }

        /// <summary>
        /// Wraps each request's callback in ActionSchedulerHandlerAsync before any action runs.
        /// </summary>
        private ActionBrowserNotificationHelper ActionBrowserNotificationHelper { get; }

        /// <summary>
        /// Applied after the browser notification helper, so its wrapper is the outermost callback
        /// that the action methods receive.
        /// </summary>
        private GlobalActionDeviceLastContactTimeHelper GlobalActionDeviceLastContactedTimeHelper { get; }

        public void Init()
        {
            // One handler serves four request type ids, and ActionSchedulerHandlerAsync casts
            // every request it gets to GlobalActionFiringActionRequest, so requests queued under
            // these ids have to be of that class.
            ActionScheduler.RegisterHandler(ActionSchedulerHandlerAsync, RequestTypeIds.GlobalAction, RequestTypeIds.CertificateGeneration, RequestTypeIds.GlobalActionFsRelated, RequestTypeIds.GoogleCloudPubSub);
        }

        /// <summary>
        /// Returns as soon as the request is queued, not when the action has run; per-device
        /// results reach the caller only through the callback.
        /// </summary>
        public async Task ExecuteGlobalAction(IEnumerable<IDevice> devices, Action action, ActionResultCallback callback, RuleRunCtxOptional ruleCtx, bool? collectData = null)
        {
            // The first argument false selects the database-backed path in the handler, which uses
            // the device objects and ignores the id list passed as null here.
            var request = new GlobalActionFiringActionRequest(false, devices, null, action, callback, ruleCtx, collectData);
            await ActionScheduler.EnqueueAsync(request);
        }

        /// <summary>
        /// Dispatches on the exact, case-sensitive action id and returns the action's own result,
        /// or true when no device qualifies. Most actions act only on devices that are approved and
        /// not deleted. Enroll, AutoName, Delay (for its marking) and the certificate actions take
        /// the full list, and the Pub/Sub action runs even with no devices. An id not listed
        /// throws, and the handler's finally block still reports the tracker's leftover ids as
        /// failures.
        /// </summary>
        private async Task<bool> ExecuteGlobalActionInternalAsync(ApplicationDbContext dbContext, IEnumerable<IDevice> devices, IDeviceIdTracker idTracker,
            Action action, ActionResultCallback callback, RuleRunCtxOptional ruleCtx, bool collectData)
        {
            // ToList takes one snapshot, so the count and the action method see the same approved,
            // non-deleted devices; devices itself is enumerated again for the total count.
            var approvedOrActiveDevices = devices.Where(x => x.Approved && !x.Deleted).ToList();
            var approvedOrActiveDevicesCount = approvedOrActiveDevices.Count();
            var devicesCount = devices.Count();

            Log.Information("ExecuteGlobalAction {ActionId} on {DevicesCount} devices, including {ActiveDevicesCount} active devices...",
                action.Id, devicesCount, approvedOrActiveDevicesCount);
            
            // Only ruleId and userId are used below; the full ruleCtx is passed whole to
            // SetStatus, which needs the chain id for rule filters.
            var (ruleId, chainId, userId) = ruleCtx;

            switch (action.Id)
            {
                case "Global_RenameDevice":
                {
                    // The || short-circuits: with 5 devices of which 0 are approved and not
                    // deleted, the result is true and the rename never runs; with 2 qualifying,
                    // only those 2 are renamed.
                    return approvedOrActiveDevicesCount == 0
                        || await ExecuteRenameDeviceGlobalActionAsync(dbContext, approvedOrActiveDevices, idTracker, action, userId);
                }
                case "Global_AddDeviceToGroup":
                {
                    return approvedOrActiveDevicesCount == 0
                        || await ExecuteAddDeviceToGroupGlobalActionAsync(dbContext, approvedOrActiveDevices, idTracker, action, callback, ruleId, userId);
                }
                case "Global_CreateXsightIncident":
                {
                    return approvedOrActiveDevicesCount == 0
                        || await ExecuteCreateXsightIncidentGlobalActionAsync(dbContext, approvedOrActiveDevices, idTracker, action, callback, ruleId, userId);
                }
                case "Global_Enroll":
                {
                    // Enrolment is checked against the full list, since approving devices that are
                    // not yet approved is what this action does.
                    return devicesCount == 0
                        || await ExecuteEnrollGlobalActionAsync(dbContext, devices, idTracker, action, callback).ConfigureAwait(false);
                }
                case "Global_SetStatus":
                {
                    return approvedOrActiveDevicesCount == 0
                        || await ExecuteSetStatusGlobalActionAsync(approvedOrActiveDevices, idTracker, action, callback, ruleCtx);
                }
                case "Global_SetDeviceModel":
                {
                    return approvedOrActiveDevicesCount == 0
                        || await ExecuteSetDeviceModelGlobalActionAsync(dbContext, approvedOrActiveDevices, idTracker, action, callback, ruleId, userId);
                }
                case "Global_SendEmailByTemplateId":
                {
                    return approvedOrActiveDevicesCount == 0
                        || await ExecuteSendEmailByTemplateIdActionAsync(dbContext, approvedOrActiveDevices, idTracker, action, callback, ruleId);
                }
                case "Global_SendSMSByTemplateId":
                {
                    return approvedOrActiveDevicesCount == 0
                        || await ExecuteSendSMSByTemplateIdActionAsync(dbContext, approvedOrActiveDevices, idTracker, action, callback, ruleId);
                }
                case "Global_AutoName":
                {
                    // AutoName also works on every device passed in, approved or not.
                    return devicesCount == 0
                        || await ExecuteAutoNameGlobalActionAsync(dbContext, devices, idTracker, action, callback, ruleId);
                }
                case "Global_DeployCertificate":
                {
                    // The ids are dropped from the tracker before delegating because the
                    // certificate service receives the callback and does its own per-device
                    // reporting; otherwise the handler's finally block would add a second result
                    // for these devices.
                    idTracker.ForgetAsProcessed(devices?.Select(x => x.Id));
                    return devicesCount == 0
                        || await CertificateActionFiringService.TriggerCertificateDeployActionAsync(dbContext, action, devices, callback, ruleId, collectData, userId)
                                                               .ConfigureAwait(false);
                }
                case "Global_GenerateAndDeployCertificate":
                {
                    idTracker.ForgetAsProcessed(devices?.Select(x => x.Id));
                    return devicesCount == 0
                        || await CertificateActionFiringService.InvokeGenerateAndDeploymentCertificateAsync(dbContext, devices, action, callback, ruleId, collectData, true, userId);
                }
                case "Global_GenerateCertificate":
                {
                    idTracker.ForgetAsProcessed(devices?.Select(x => x.Id));
                    return devicesCount == 0
                        || await CertificateActionFiringService.InvokeGenerateAndDeploymentCertificateAsync(dbContext, devices, action, callback, ruleId, collectData, false, userId);
                }
                case "Global_DeployFilestoreRootCertificate":
                {
                    idTracker.ForgetAsProcessed(devices?.Select(x => x.Id));
                    return devicesCount == 0
                        || await CertificateActionFiringService.TriggerRootCertificateDeployActionAsync(dbContext, devices, callback, ruleId, collectData, userId: userId).ConfigureAwait(false);
                }
                case "Global_PushFilestoreRootCertificate":
                {
                    idTracker.ForgetAsProcessed(devices?.Select(x => x.Id));
                    return devicesCount == 0
                        || await CertificateActionFiringService.TriggerPushFileStoreRootCertificateActionAsync(dbContext, devices, callback, ruleId, collectData, userId: userId).ConfigureAwait(false);
                }

                case "Global_PushDratavoConnectRootCertificate":
                {
                    idTracker.ForgetAsProcessed(devices?.Select(x => x.Id));
                    return devicesCount == 0
                        || await CertificateActionFiringService.TriggerPushDratavoConnectRootCertificateActionAsync(dbContext, devices, callback, ruleId, collectData, userId : userId).ConfigureAwait(false);
                }
                case "Global_PostSlackMessageByTemplateId":
                {
                    // Counts the filtered list like the actions above; List.Count and Count() give
                    // the same number here.
                    return approvedOrActiveDevices.Count == 0
                        || await ExecutePostSlackMessageByTemplateIdActionAsync(dbContext, approvedOrActiveDevices, idTracker, action, callback, ruleId);
                }
                case "Global_Delay":
                {
                    // Only the filtered count decides whether to run, but the full device list is
                    // passed in, so every device, approved or not, gets marked processed.
                    return approvedOrActiveDevices.Count == 0
                        || await ExecuteDelayActionAsync(devices, idTracker, action);
                }
                case "Global_SendEventInfoToGoogleCloudPubSub":
                {
                    // No zero-device check; the Pub/Sub method is called even with an empty list
                    // and does its own tracker handling.
                    return await ExecuteSendEventInfoToGoogleCloudPubSubActionAsync(devices, idTracker, action, callback).ConfigureAwait(false);
                }
                default:
                    // This exception leaves through the handler's try block after its finally
                    // block has reported results.
                    throw new Exception("Unknown action id = " + action.Id);
            }
        }

        public async Task ExecuteGlobalActionCached(List<int> deviceIds, Action action, ActionResultCallback callback, RuleRunCtxOptional ruleCtx, bool? collectData = null)
        {
            // The flag true selects the cache-based path; only ids travel with the request, and
            // the device objects are left null.
            var request = new GlobalActionFiringActionRequest(true, null, deviceIds, action, callback, ruleCtx, collectData);
            await ActionScheduler.EnqueueAsync(request);
        }

        /// <summary>
        /// Supports only the status and compliance status actions. Ids are filtered against the
        /// device cache instead of loaded device objects, and an empty result returns true without
        /// running anything. Any other id throws.
        /// </summary>
        private async Task<bool> ExecuteGlobalActionCachedInternalAsync(IEnumerable<int> deviceIds, IDeviceIdTracker idTracker, Action action, ActionResultCallback callback, RuleRunCtxOptional ruleCtx)
        {
            var cacheManagerDevice = CacheManager.GetCacheManagerDevice();
            // The predicate keeps cached devices that are approved, not deleted and in the
            // requested list; ids [4,5,6] where 5 is deleted give [4,6]. Contains on the
            // IEnumerable scans the input for each cached device it is asked about.
            var activeClusterDeviceIdsContained = cacheManagerDevice.FilterDeviceIdsWhere(deviceIds, d => d.Approved && !d.Deleted && deviceIds.Contains(d.Id));

            Log.Information("ExecuteGlobalActionCached {ActionId} on {DeviceIdsCount} devices, including {Count} active devices...", 
                    action.Id, deviceIds.Count(), activeClusterDeviceIdsContained.Count);

            switch (action.Id)
            {
                case "Global_SetStatus":
                    return activeClusterDeviceIdsContained.Count == 0
                        || await ExecuteSetStatusGlobalActionCachedAsync(activeClusterDeviceIdsContained, idTracker, action, callback, ruleCtx);
                case "Global_SetComplianceStatus":
                    return activeClusterDeviceIdsContained.Count == 0
                        || await ExecuteSetComplianceStatusGlobalActionCachedAsync(activeClusterDeviceIdsContained, idTracker, action, ruleCtx);
                default:
                    throw new Exception("Unknown action id = " + action.Id);
            }
        }

        private async Task ActionSchedulerHandlerAsync(IActionRequest actionRequestArg)
        {
            // A direct cast: any other request class throws InvalidCastException here, while the
            // ?. chains below tolerate a null Action.
            var actionRequest = (GlobalActionFiringActionRequest)actionRequestArg;
            var action = actionRequest?.Action;
            // A missing action is logged and reported under the placeholder id "?".
            var actionId = action?.Id ?? "?";

            var unknownAction = false;
            string actionName;
            // The descriptor supplies the display name; an id without a descriptor keeps its raw
            // id as the name and is rejected further down, after the callback wrappers are in
            // place so those failures pass through them too.
            if (GlobalActionService.TryGetDescriptorByActionId(actionId, out var descriptor))
            {
                actionName = descriptor.Name;
            }
            else
            {
                unknownAction = true;
                actionName = actionId;
            }

            if (action != null)
            {
                // Overwrites the name on the request's own Action object; later steps such as the
                // email, Slack and incident paths read action.Name and so see the descriptor name.
                action.Name = actionName;
            }

            // Explicit ids and the device objects' ids are merged; Union removes duplicates, so
            // ids [1,2] and devices [2,3] give 1, 2, 3.
            var ids = actionRequest?.DeviceIds ?? Array.Empty<int>();
            var devIds = actionRequest?.Devices?.Select(x => x.Id) ?? Array.Empty<int>();
            // deviceIds stays a lazy query and is re-enumerated by the tracker, each helper and
            // the unknown-action report.
            var deviceIds = ids.Union(devIds);
            // The tracker starts with every merged id; action methods later mark ids processed or
            // forget them, and the finally block reports by those two sets.
            var idTracker = ActionResultTracker.GetTracker(deviceIds);
            var callback = actionRequest!.Callback;
            
            // Each helper returns the callback to use from then on, possibly a wrapper around the
            // one passed in, so the order of these two lines decides the nesting.
            callback = ActionBrowserNotificationHelper.SubscribeForResultsIfRequired(SubscriptionUseCases.GlobalActionFiringService, action, callback, deviceIds, actionRequest.UserId);
            callback = GlobalActionDeviceLastContactedTimeHelper.SubscribeForResultsIfRequired(action, callback, deviceIds);

            if (action == null || unknownAction)
            {
                // Fails every merged id with the same message and returns before the try block, so
                // the finally report does not run for this request.
                await TriggerActionResultCallbackAsync(callback, false, deviceIds, idTracker, $"Unknown action id = {actionId}", null);
                return;
            }
            try
            {
                // Rebuilds the rule context from the request's flat fields so the internal methods
                // can deconstruct it.
                var ruleCtx = new RuleRunCtxOptional(actionRequest.RuleId, actionRequest.ChainId, actionRequest.UserId);
                
                if (actionRequest.Cached)
                {
                    // The cached path uses only the request's id list; any device objects are
                    // ignored and no database context is created.
                    await ExecuteGlobalActionCachedInternalAsync(actionRequest.DeviceIds, idTracker, actionRequest.Action, callback, ruleCtx);
                }
                else
                {
                    // using var disposes the context when the else block ends, which is before the
                    // finally block sends its callbacks.
                    using var dbContext = MsDbContextFactory.CreateNewApplicationDbContext();
                    // A null CollectData becomes false here.
                    var collectData = actionRequest.CollectData.GetValueOrDefault();
                    await ExecuteGlobalActionInternalAsync(dbContext, actionRequest.Devices, idTracker, actionRequest.Action, callback, ruleCtx, collectData);
                }
            }
            finally
            {
                // Each report has its own try, so a failure while reporting processed devices does
                // not stop the not-processed report that follows.
                try
                {
                    // Every id still marked processed gets a success callback with no message.
                    await TriggerActionResultCallbackAsync(callback, true, idTracker.MarkedAsProcessedIds, idTracker, null, null);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to trigger action result callback for processed devices");
                }

                try
                {
                    // Ids neither marked processed nor forgotten, such as those left when an
                    // action threw part way, get a failure callback with a generic message.
                    await TriggerActionResultCallbackAsync(callback, false, idTracker.NotProcessedIds, idTracker, "action was not properly processed", null);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to trigger action result callback for not processed devices");
                }
            }

        }

        /// <summary>
        /// Builds the incident from the first value of the Title, Description and Priority inputs.
        /// With a rule id, the rule's name is appended after a blank line: description "Disk full"
        /// with rule "Low disk" becomes "Disk full", two line breaks, then the sentence naming "Low
        /// disk". A rule with no info leaves the quoted name empty.
        /// </summary>
        private WebEntities.XsightIncident CreateXsightIncidentFromAction(Action action, int? ruleId)
        {
            var title = action.Inputs["Title"].Values.Value[0];
            var description = action.Inputs["Description"].Values.Value[0];

            if (ruleId.HasValue)
            {
                var ruleInfo = RulesService2.GetRuleInfo(ruleId.Value);
                description += $"{"\n"}{$"\nThis ticket is created by DRATAVO CONNECT's rule \"{ruleInfo?.name}\"."}";
            }

            var priority = action.Inputs["Priority"].Values.Value[0];
            return new XsightIncident { Description = description, Title = title, Priority = priority };
        }

        /// <summary>
        /// Renames each device and optionally sets its description, writing both into the device
        /// cache. Macros are resolved per device only when a string contains them; otherwise one
        /// literal value serves every device. An empty name skips renaming and its audit entry,
        /// while a non-null description, even an empty one, is still written. Every device is
        /// marked processed and the method always returns true.
        /// </summary>
        private async Task<bool> ExecuteRenameDeviceGlobalActionAsync(ApplicationDbContext context, IReadOnlyList<IDevice> devices, IDeviceIdTracker idTracker, Action action, int? userId)
        {
            var name = RenameDeviceActionBuilder.RetrieveNameFromAction(action.Inputs);
            var descriptionString = RenameDeviceActionBuilder.RetrieveDescriptionFromAction(action.Inputs);

            Dictionary<int, string> deviceNames = null;
            var probe = MacrosService.AnalyzeString(name);
            if (probe.HasMacros)
            {
                deviceNames = new Dictionary<int, string>();
                // The delegate fills the dictionary with one resolved value per device id it is
                // called for.
                await probe.ResolveMacrosForDevicesAsync(devices, (device, value) => deviceNames[device.Id] = value);
            }

            Dictionary<int, string> deviceDescriptions = null;
            // A null description means the input was not given, so descriptions are left as they
            // are.
            if (descriptionString != null)
            {
                var descriptionProbe = MacrosService.AnalyzeString(descriptionString);
                if (descriptionProbe.HasMacros)
                {
                    deviceDescriptions = new Dictionary<int, string>();
                    await descriptionProbe.ResolveMacrosForDevicesAsync(devices, (device, value) => deviceDescriptions[device.Id] = value);
                }
            }

            var cacheManagerDevice = CacheManager.GetCacheManagerDevice();

            foreach (var device in devices)
            {
                // A device with no resolved entry falls back to the raw input string, macros
                // included.
                var workName = deviceNames?.TryGetValue(device.Id, out var workingName) == true 
                    ? workingName 
                    : name;
                var workDescription = deviceDescriptions?.TryGetValue(device.Id, out var workingDescription) == true
                    ? workingDescription
                    : descriptionString;

                // Only the fields set below are carried into the cache update, so a skipped name
                // or description leaves that value as it is.
                var syntheticDto = new SyntheticDTO();

                if (!string.IsNullOrEmpty(workName))
                {
                    var oldName = device.Name;
                    syntheticDto.Name = workName;

                    var newProperties = new Dictionary<string, string> { { "synthetic#device_name", workName } };
                    var oldProperties = new Dictionary<string, string> { { "synthetic#device_name", oldName } };
                    // The audit records the old and new names under the synthetic device name key;
                    // description changes are not audited.
                    AuditLoggingService.DeviceUpdateProperties(device.Id, workName, action, newProperties, oldProperties, userId);
                }

                if (workDescription != null)
                {
                    syntheticDto.Description = workDescription;
                }

                cacheManagerDevice.UpdateDeviceState(device.Id, null, syntheticDto, userId);

                idTracker.MarkAsProcessed(device.Id);
            }

            if (userId.HasValue)
            {
                // Only user-initiated renames wait for a blocking sync of the cache to the
                // database before returning; rule-driven renames leave the changes in the cache.
                await CacheManager.SyncToDBNowBlockingAsync();
            }

            return true;
        }

        /// <summary>
        /// Puts devices into a target group in one of three modes and reports failures per device.
        /// A missing or unknown target group fails every device with NotFoundDeviceGroup and
        /// returns false. Devices the group service rejects are reported individually and kept out
        /// of the processed set, and an exception fails all devices. Example: devices 1, 2, 3 with
        /// SameRootDeviceIds [2] and InvalidDeviceIds [3] give failure callbacks for 2 and 3 while
        /// only 1 is marked processed.
        /// </summary>
        private async Task<bool> ExecuteAddDeviceToGroupGlobalActionAsync(ApplicationDbContext context, IEnumerable<IDevice> devices, IDeviceIdTracker idTracker,
            Action action, ActionResultCallback callback, int? ruleId, int? userId)
        {
            IDeviceGroup targetGroup = null;
            var targetGroupId = AddDeviceToGroupActionBuilder.RetrieveTargetGroupIdFromAction(action.Inputs);
            var sourceGroupIds = AddDeviceToGroupActionBuilder.RetrieveSourceGroupIdsFromAction(action.Inputs);
            var findGroupSuccess = false;

            // Without a target id the group is never looked up, so the error message and the
            // response bag carry an empty id.
            if (targetGroupId.HasValue)
            {
                targetGroup = DeviceGroupService.FindById(context, targetGroupId.Value);
                if (targetGroup != null)
                    findGroupSuccess = true;
            }

            if (findGroupSuccess == false)
            {
                var errMsg = $"Could not find group with ID: {targetGroupId}";

                Log.Error(errMsg);

                var errorCode = ErrorCode.NotFoundDeviceGroup;
                var responseBagItem = new GlobalActionResponseBagItem(errorCode, targetGroupId?.ToString());

                await TriggerActionResultCallbackAsync(callback, false, devices?.Select(x => x.Id), idTracker, errMsg, responseBagItem);

                return false;
            }

            // When this input is true, devices are moved into the target with no source groups
            // given, regardless of any source groups in the inputs.
            var isPropagationLeaf = AddDeviceToGroupActionBuilder.RetrieveRemoveFromAllGroupsFromAction(action.Inputs);
            var deviceIds = devices.Select(x => x.Id).ToList();
            var failedDeviceIds = new HashSet<int>();

            try
            {
                // Replaced in every branch below; the initial instance is never read.
                var result = new DeviceGroupResultDto();

                if (isPropagationLeaf)
                {
                    // targetGroupId.Value is safe here because reaching this point requires the id
                    // to have had a value and the group to have been found.
                    result = await DeviceGroupService.MoveDevicesToGroupAsync(context, deviceIds, targetGroupId.Value);
                }
                else if (sourceGroupIds.Any())
                {
                    // With source groups listed, devices are moved from those groups only.
                    result = await DeviceGroupService.MoveDevicesToGroupAsync(context, deviceIds, targetGroupId.Value, sourceGroupIds);
                }
                else
                {
                    // Otherwise devices are added without leaving their current groups; the
                    // meaning of the three flags lies in the group service.
                    result = await DeviceGroupService.AddDevicesToGroupAsync(context, deviceIds, targetGroup.Id, true, false, false);
                }

                if (result.SameRootDeviceIds != null && result.SameRootDeviceIds.Any())
                {
                    // Collected so these ids are excluded from the processed set below, since
                    // their failure callbacks were already sent.
                    failedDeviceIds.UnionWith(result.SameRootDeviceIds);
                    var errMsg = $"Could not add the device to the group '{targetGroup.GroupName}'; the device already exists in this group tree.";
                    var responseBagItem = new GlobalActionResponseBagItem(ErrorCode.DeviceGroupDeviceAlreadyExistsInGroupTreeError, targetGroup.GroupName);
                    await TriggerActionResultCallbackAsync(callback, false, result.SameRootDeviceIds, idTracker, errMsg, responseBagItem);
                }
                if (result.InvalidDeviceIds != null && result.InvalidDeviceIds.Any())
                {
                    failedDeviceIds.UnionWith(result.InvalidDeviceIds);
                    await TriggerActionResultCallbackAsync(callback, false, result.InvalidDeviceIds, idTracker, "Add devices to group failed because device ids are not found", null);
                }

                // Only ids the group service did not reject count as processed.
                idTracker.MarkAsProcessed(deviceIds.Except(failedDeviceIds));
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to add Device(s) to group");
                await TriggerActionResultCallbackAsync(callback, false, devices.Select(x => x.Id), idTracker, e.Message, null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Approves devices for enrolment and reports each rejected one separately. The approval
        /// service returns an approval flag per device and whether the licence device limit was
        /// hit. The result is the AND of all flags, so approvals true, false, true give false.
        /// Devices missing from the returned pairs are neither marked nor reported here and end up
        /// in the handler's not-processed report.
        /// </summary>
        private async Task<bool> ExecuteEnrollGlobalActionAsync(ApplicationDbContext context, IEnumerable<IDevice> devices, IDeviceIdTracker idTracker, Action action, ActionResultCallback callback)
        {
            var result = true;

            var (approvedDevices, deviceLimitReached)
                = await DeviceApprovalService.ApproveDevicesForEnrollmentRule(context, devices).ConfigureAwait(false);

            // Looked up once before the loop; it is used only when the limit flag is set.
            TranslationService.TryGetTranslatedValue("EnrolmentFailDueToLicenseDeviceLimit", out var deviceLimitMsg);

            foreach (var (deviceId, isApproved) in approvedDevices)
            {
                result &= isApproved;

                if (isApproved)
                {
                    idTracker.MarkAsProcessed(deviceId);
                }
                else
                {
                    // Without the limit flag a rejected device's failure carries an empty message.
                    var deviceLimitExceededMsg = deviceLimitReached ? deviceLimitMsg : string.Empty;

                    // Each rejected device triggers a failure callback for that device only.
                    await TriggerActionResultCallbackAsync(callback, false, deviceId, idTracker, deviceLimitExceededMsg, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates one incident covering all devices, passing their names along. Success marks
        /// every device processed. On failure the error code comes from a BaseException when the
        /// exception is one, otherwise the incident creation default, and every device gets a
        /// failure callback whose response bag holds that code and the action name.
        /// </summary>
        private async Task<bool> ExecuteCreateXsightIncidentGlobalActionAsync(ApplicationDbContext context, IList<IDevice> devices, IDeviceIdTracker idTracker, Action action, ActionResultCallback callback, int? ruleId, int? userId)
        {
            var incident = CreateXsightIncidentFromAction(action, ruleId);
            var deviceIds = devices.Select(x => x.Id).ToArray();
            incident.DeviceIds = deviceIds;

            var errMsg = string.Empty;
            GlobalActionResponseBagItem responseBagItem = null;

            bool result;

            try
            {
                await XsightTicketService.Create(context, incident, devices.Select(x => x.Name)).ConfigureAwait(false);
                idTracker.MarkAsProcessed(deviceIds);
                result = true;
            }
            catch (Exception e)
            {
                var errorCode = ErrorCode.XsightIncidentCreationError;

                if (e is BaseException exception)
                {
                    errorCode = exception.ErrorCode;
                }

                errMsg = e.Message;
                responseBagItem = new GlobalActionResponseBagItem(errorCode, action.Name);
                result = false;
            }

            if (!result)
            {
                await TriggerActionResultCallbackAsync(callback, false, deviceIds, idTracker, errMsg, responseBagItem);
            }

            return result;
        }

        /// <summary>
        /// Sets a device status on each device, one device at a time. For each device it saves
        /// history, updates the cache, marks the device processed, runs rules with the changed
        /// properties and writes an audit entry. A status that does not parse fails every device.
        /// If rules throw for one device, that device is already marked processed and the remaining
        /// ones stay unprocessed.
        /// </summary>
        private async Task<bool> ExecuteSetStatusGlobalActionAsync(IList<IDevice> devices, IDeviceIdTracker idTracker, Action action, ActionResultCallback callback, RuleRunCtxOptional ruleCtx)
        {
            var status = action.Inputs["Status"].Values.Value[0];

            // TryParse ignores case and also accepts numeric strings; IsDefined then rejects
            // numbers that name no member, so "99" fails when the enum has no value 99.
            if (!Enum.TryParse<DeviceStatus>(status, true, out var parsedDeviceStatus) || !Enum.IsDefined(typeof(DeviceStatus), parsedDeviceStatus))
            {
                var errMsg = "Could not parse device status: " + status;
                Log.Error(errMsg);
                await TriggerActionResultCallbackAsync(callback, false, devices.Select(x => x.Id), idTracker, errMsg, null);
                return false;
            }

            // Old statuses are captured before any update so the audit entries show the value each
            // device had beforehand.
            var deviceOldStatusDict = devices.ToDictionary(x=> x.Id, x => x.Status);

            // Yields each device paired with an action whose inputs have macros resolved for that
            // device.
            var macrosDevices = new MacrosActionDevicesCollection<IDevice>(MacrosService, action, devices, d => d.Id);

            bool hasComment = action.Inputs.TryGetValue("Comment", out var commentInput) && commentInput.Values.IsNotNull();
            // One shared comment is used when there is no comment input or the collection reports
            // no macros; otherwise the comment is read from each device's resolved action.
            bool useCommonComment = !hasComment || !macrosDevices.HasMacros;
            // Without a comment input the shared comment is an empty string.
            string commonComment = useCommonComment && hasComment ? commentInput.Values?.Value[0] : string.Empty;

            await foreach (var actionDevices in macrosDevices.GetActionDeviceEnumerableAsync())
            {
                var currentComment = string.Empty;
                if (useCommonComment)
                {
                    currentComment = commonComment;
                }
                else if (actionDevices.Action.Inputs.TryGetValue("Comment", out commentInput) && commentInput.Values.IsNotNull())
                {
                    currentComment = commentInput.Values?.Value[0];
                }
                var (ruleId, chainId, userId) = ruleCtx;
                // History is saved per device here, before the cache update and the rule run.
                DevicesService.SaveStatusFlagHistory(new[] { actionDevices.Device.Id }, parsedDeviceStatus, ruleId, userId, currentComment);

                // The cache returns the properties that changed, and these go into the rule
                // filters so rules see what this update altered.
                var changedProps = CacheManager.GetCacheManagerDevice().UpdateDeviceState(actionDevices.Device.Id, null, new SyntheticDTO{Status = parsedDeviceStatus}, userId);

                idTracker.MarkAsProcessed(actionDevices.Device.Id);

                var filters = BuildRuleFilters(actionDevices.Device.Id, RunRuleReason.SetStatusActionFired, ruleId, chainId);
                filters.changedProperties = changedProps;
                await RulesService2.RunRulesAsync(filters);

                var newProperties = new StateLite();
                newProperties.Properties["synthetic#device_status"] = status;
                // The new audit value is the status text as given in the input, while the old
                // value is the enum's ToString from the snapshot.
                var oldProperties = new Dictionary<string, string> { { "synthetic#device_status", deviceOldStatusDict[actionDevices.Device.Id].ToString() } };
                AuditLoggingService.DeviceUpdateProperties(actionDevices.Device.Id, actionDevices.Device.Name, actionDevices.Action, newProperties.Properties, oldProperties, userId);
            }

            return true;
        }

        /// <summary>
        /// Cache-based status update for ids already filtered to approved, non-deleted devices.
        /// Unlike the variant above, it applies only TryParse, reads one comment for all devices
        /// and saves history in one batch before any cache update. It runs rules without changed
        /// properties and writes audit entries without a user id. Every id is marked processed in
        /// turn and the method returns true.
        /// </summary>
        private async Task<bool> ExecuteSetStatusGlobalActionCachedAsync(List<int> deviceIds, IDeviceIdTracker idTracker, Action action, ActionResultCallback callback, RuleRunCtxOptional ruleCtx)
        {
            var status = action.Inputs["Status"].Values.Value[0];

            // Only TryParse is applied here, so a numeric string passes even if no status member
            // has that value.
            if (!Enum.TryParse<DeviceStatus>(status, true, out var parsedDeviceStatus))
            {
                var errMsg = "Could not parse device status: " + status;
                Log.Error(errMsg);
                await TriggerActionResultCallbackAsync(callback, false, deviceIds, idTracker, errMsg, null);
                return false;
            }

            var currentComment = string.Empty;
            if (action.Inputs.TryGetValue("Comment", out var commentInput) && commentInput.Values.IsNotNull())
            {
                currentComment = commentInput.Values?.Value[0];
            }

            var deviceOldStatusDict = new Dictionary<int, string>();
            foreach (var deviceId in deviceIds)
            {
                // Old statuses are read from the cache before the batch history write and the
                // updates that follow.
                deviceOldStatusDict[deviceId] = CacheManager.GetCacheManagerDevice().GetDeviceStatus(deviceId).ToString();
            }

            var (ruleId, chainId, userId) = ruleCtx;
            DevicesService.SaveStatusFlagHistory(deviceIds.ToArray(), parsedDeviceStatus, ruleId, userId, currentComment);
            foreach (var deviceId in deviceIds)
            {
                CacheManager.GetCacheManagerDevice().UpdateDeviceState(deviceId, null, new SyntheticDTO{Status = parsedDeviceStatus}, userId);
                idTracker.MarkAsProcessed(deviceId);

                // This state object only supplies the new value for the audit entry; the rule
                // filters do not use it.
                var profProp = new StateLite();
                profProp.Properties["synthetic#device_status"] = status;
                var filters = BuildRuleFilters(deviceId, RunRuleReason.SetStatusActionFired, ruleId, chainId);
                
                await RulesService2.RunRulesAsync(filters);

                var oldProperties = new Dictionary<string, string> { { "synthetic#device_status", deviceOldStatusDict[deviceId].ToString() } };
                AuditLoggingService.DeviceUpdateProperties(deviceId, CacheManager.GetCacheManagerDevice().GetName(deviceId), action, profProp.Properties, oldProperties);
            }

            return true;
        }

        /// <summary>
        /// Cache-based compliance status update that skips devices already at the target status. An
        /// unparsable status is logged, every id is marked processed and false is returned; this
        /// method takes no callback. Example: ids 1, 2, 3 where 2 already has the target status
        /// gives 2 marked processed untouched, and history, cache updates, rule runs and audits for
        /// 1 and 3.
        /// </summary>
        private async Task<bool> ExecuteSetComplianceStatusGlobalActionCachedAsync(List<int> deviceIds, IDeviceIdTracker idTracker, Action action, RuleRunCtxOptional ruleCtx)
        {
            var status = action.Inputs["Status"].Values.Value[0];

            if (!Enum.TryParse<ComplianceStatus>(status, true, out var parsedComplianceStatus) || !Enum.IsDefined(typeof(ComplianceStatus), parsedComplianceStatus))
            {
                Log.Error("Could not parse compliance status: {Status}", status);
                idTracker.MarkAsProcessed(deviceIds);
                return false;
            }

            // change compliance status list that the status is not equal to new status
            var deviceOldComplianceStatusDict = new Dictionary<int, string>();
            foreach (var deviceId in deviceIds)
            {
                if (CacheManager.GetCacheManagerDevice().GetComplianceStatus(deviceId) != parsedComplianceStatus)
                {
                    deviceOldComplianceStatusDict[deviceId] = CacheManager.GetCacheManagerDevice().GetComplianceStatus(deviceId).ToString();
                }
                else
                {
                    idTracker.MarkAsProcessed(deviceId);
                }
            }

            var idsToUpdate = deviceOldComplianceStatusDict.Keys.ToArray();
            // When every device already had the target status, nothing is written and the result
            // is true.
            if (idsToUpdate.Length == 0)
            {
                return true;
            }

            var (ruleId, chainId, userId) = ruleCtx;
            // History is saved once for the ids that actually change, before the per-device
            // updates.
            DevicesService.SaveComplianceHistory(idsToUpdate, parsedComplianceStatus, ruleId, userId, string.Empty);
            foreach (var deviceId in idsToUpdate)
            {
                CacheManager.GetCacheManagerDevice().UpdateDeviceState(deviceId, null, new SyntheticDTO {ComplianceStatus = parsedComplianceStatus}, userId);

                idTracker.MarkAsProcessed(deviceId);

                // The key is built from the enum's numeric value; a value of 1 gives
                // "compliance_status_1". The translated text is used only as the audit's new
                // value.
                TranslationService.TryGetTranslatedValue("compliance_status_" + ((int)parsedComplianceStatus), out var translatedComplianceStatus);
                var profProp = new StateLite();
                profProp.Properties["synthetic#compliance_status"] = translatedComplianceStatus;
                var filters = BuildRuleFilters(deviceId, RunRuleReason.ComplianceStatusUpdated, ruleId, chainId);
                await RulesService2.RunRulesAsync(filters);

                var oldProperties = new Dictionary<string, string> { { "synthetic#compliance_status", deviceOldComplianceStatusDict[deviceId].ToString() } };
                AuditLoggingService.DeviceUpdateProperties(deviceId, CacheManager.GetCacheManagerDevice().GetName(deviceId), action, profProp.Properties, oldProperties);
            }
            
            return true;
        }

        /// <summary>
        /// Builds rule filters for one device. With no rule id the initiator carries only the
        /// reason; with one, it also carries the rule id, the rule's name looked up through the
        /// rules service and the chain id, so rules run by this action can be traced back to the
        /// rule chain that fired it.
        /// </summary>
        private RuleFilters BuildRuleFilters(int deviceId, RunRuleReason reason, int? ruleId, uint? chainId)
        {
            var filters = new RuleFilters { deviceIds = new List<int> { deviceId } };

            if (ruleId == null)
            {
                filters.initiator = new RuleRunInitiator(reason);
            }
            else
            {
                var ruleName = RulesService2.GetRuleInfo(ruleId.Value).name;
                filters.initiator = new RuleRunInitiator(reason, ruleId, ruleName, chainId);
            }

            return filters;
        }

        /// <summary>
        /// Sets the model on each device, taking the first Model value from that device's
        /// macro-resolved action. Devices whose profile lacks a model property are reported inside
        /// SetDeviceModelForDeviceAsync and not marked here. Always returns true.
        /// </summary>
        private async Task<bool> ExecuteSetDeviceModelGlobalActionAsync(ApplicationDbContext context, IList<IDevice> devices, IDeviceIdTracker idTracker, Action action, ActionResultCallback callback, int? ruleId, int? userId)
        {
            var macrosDevices = new MacrosActionDevicesCollection<IDevice>(this.MacrosService, action, devices, d => d.Id);
            await foreach (var (actionModel, device) in macrosDevices.GetActionDeviceEnumerableAsync())
            {
                var model = actionModel.Inputs["Model"].Values.Value[0];

                if (await SetDeviceModelForDeviceAsync(context, device, model, idTracker, actionModel, callback, ruleId, userId))
                {
                    idTracker.MarkAsProcessed(device?.Id);
                }
            }

            return true;
        }

        /// <summary>
        /// Parses the template id and hands the devices and callback to the email service. An id
        /// that does not parse, or any exception, fails every device and returns false. On success
        /// the ids are dropped from the tracker, because the email service received the callback
        /// and the handler must not report these devices again.
        /// </summary>
        private async Task<bool> ExecuteSendEmailByTemplateIdActionAsync(ApplicationDbContext context, IList<IDevice> devices, IDeviceIdTracker idTracker, Action action, ActionResultCallback callback, int? ruleId)
        {
            try
            {
                if (!int.TryParse(action.Inputs["TemplateId"].Values.Value[0], out var id))
                {
                    var errMsg = "Could not parse template id: " + action.Inputs["TemplateId"].Values.Value[0];
                    Log.Error(errMsg);
                    await TriggerActionResultCallbackAsync(callback, false, devices.Select(x => x.Id), idTracker, errMsg, null);
                    return false;
                }

                await EmailService.SendDevicesRelatedEmailWithTemplateIdAsync(id, devices, action.Name, callback);

                idTracker.ForgetAsProcessed(devices?.Select(x => x.Id));
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception happens when execute action {ActionId}", action.Id);
                await TriggerActionResultCallbackAsync(callback, false, devices.Select(x => x.Id), idTracker, "Exception happens when execute action " + action.Id + ": " + e.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Same flow as the email action for SMS, except the service receives no action name.
        /// </summary>
        private async Task<bool> ExecuteSendSMSByTemplateIdActionAsync(ApplicationDbContext context, IList<IDevice> devices, IDeviceIdTracker idTracker, Action action, ActionResultCallback callback, int? ruleId)
        {
            try
            {
                if (!int.TryParse(action.Inputs["TemplateId"].Values.Value[0], out var id))
                {
                    var errMsg = "Could not parse template id: " + action.Inputs["TemplateId"].Values.Value[0];
                    Log.Error(errMsg);
                    await TriggerActionResultCallbackAsync(callback, false, devices.Select(x => x.Id), idTracker, errMsg, null);
                    return false;
                }

                await SMSService.SendDevicesRelatedSmsAsync(id, devices, callback);

                idTracker.ForgetAsProcessed(devices?.Select(x => x.Id));
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception happens when execute action {ActionId}", action.Id);
                await TriggerActionResultCallbackAsync(callback, false, devices.Select(x => x.Id), idTracker, "Exception happens when execute action " + action.Id + ": " + e.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Same flow as the email action, posting to Slack; the service receives the template id,
        /// devices, action name and callback.
        /// </summary>
        private async Task<bool> ExecutePostSlackMessageByTemplateIdActionAsync(ApplicationDbContext context, IList<IDevice> devices, IDeviceIdTracker idTracker, Action action, ActionResultCallback callback, int? ruleId)
        {
            try
            {
                if (!int.TryParse(action.Inputs["TemplateId"].Values.Value[0], out var id))
                {
                    var errMsg = "Could not parse template id: " + action.Inputs["TemplateId"].Values.Value[0];
                    Log.Error(errMsg);
                    await TriggerActionResultCallbackAsync(callback, false, devices.Select(x => x.Id), idTracker, errMsg, null);
                    return false;
                }

                await SlackService.PostDevicesRelatedMessageWithTemplateIdAsync(id, devices, action.Name, callback);

                idTracker.ForgetAsProcessed(devices?.Select(x => x.Id));
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception happens when execute action {ActionId}", action.Id);
                await TriggerActionResultCallbackAsync(callback, false, devices.Select(x => x.Id), idTracker, "Exception happens when execute action " + action.Id + ": " + e.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Does no waiting: a delay only has meaning inside a workflow, so a standalone run logs an
        /// error with the configured duration, marks every passed device processed and returns a
        /// completed true result.
        /// </summary>
        private static Task<bool> ExecuteDelayActionAsync(IEnumerable<IDevice> devices, IDeviceIdTracker idTracker, Action action)
        {
            DelayActionBuilder.RetrieveDurationFromAction(action.Inputs, out var duration);

            Log.Error("The delay action (with a duration of {Duration} seconds) is intended to be executed as part of a workflow. It should not have been executed as a standalone device action.", duration);
            idTracker.MarkAsProcessed(devices?.Select(x => x.Id));
            return Task.FromResult(true);
        }

        /// <summary>
        /// Drops the ids from the tracker, then passes the devices, action and callback to the
        /// Pub/Sub event service, which reports results itself. A null device list gives a null id
        /// list.
        /// </summary>
        private async Task<bool> ExecuteSendEventInfoToGoogleCloudPubSubActionAsync(IEnumerable<IDevice> devices, IDeviceIdTracker idTracker, Action action, ActionResultCallback callback)
        {
            var deviceIds = devices?.Select(x => x.Id).ToList();
            // All the ids were already added to the idTracker in ActionSchedulerHandlerAsync().
            idTracker.ForgetAsProcessed(deviceIds);

            await GoogleCloudPubSubEventService.AssembleAndPublishEventAsync(devices, action, callback).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Checks that the raw Name input is not empty before resolving macros, failing every
        /// device and returning false when it is. Each device then gets the first Name value from
        /// its own macro-resolved action written into the cache, without a user id and without an
        /// audit entry, and is marked processed.
        /// </summary>
        private async Task<bool> ExecuteAutoNameGlobalActionAsync(ApplicationDbContext context, IEnumerable<IDevice> devices, IDeviceIdTracker idTracker, Action action, ActionResultCallback callback, int? ruleId)
        {
            var name = action.Inputs["Name"].Values.Value[0];
            if (string.IsNullOrEmpty(name))
            {
                var errMsg = "AutoName input is null or empty";
                Log.Error(errMsg);
                await TriggerActionResultCallbackAsync(callback, false, devices.Select(x => x.Id), idTracker, errMsg, null);
                return false;
            }
            var macrosDevices = new MacrosActionDevicesCollection<IDevice>(MacrosService, action, devices, d => d.Id);

            await foreach (var actionDevices in macrosDevices.GetActionDeviceEnumerableAsync())
            {
                name = actionDevices.Action.Inputs["Name"].Values.Value[0];

                CacheManager.GetCacheManagerDevice().UpdateDeviceState(actionDevices.Device.Id, null, new SyntheticDTO { Name = name });

                idTracker.MarkAsProcessed(actionDevices.Device.Id);
            }

            return true;
        }

        /// <summary>
        /// Sets one device's model through the profile and state parser, which takes the database
        /// context, unlike the cache-only updates elsewhere. A device whose type profile lacks the
        /// model property gets a failure callback and false. The previous value is read on a
        /// best-effort basis for the audit, and the changed properties are passed to group mapping.
        /// </summary>
        private async Task<bool> SetDeviceModelForDeviceAsync(ApplicationDbContext context, IDevice device, string model, IDeviceIdTracker idTracker,
            Action action, ActionResultCallback callback, int? ruleId, int? userId)
        {
            if (GetPropertyFromDeviceProfile(device, "base-module#model-id") == null)
            {
                var errMsg = $"Profile for device type {device.DeviceTypeId} does not contain model id, failing SetDeviceModelAction";
                Log.Warning(errMsg);
                await TriggerActionResultCallbackAsync(callback, false, device.Id, idTracker, errMsg, null);
                return false;
            }

            string prevModelValue = null;
            try
            {
                // A lookup that throws is only logged, and prevModelValue stays null, so the audit
                // then records no old value.
                CacheManager.GetCacheManagerDevice().TryGetDeviceProp_Legacy(device.Id, "base-module#model-id", out prevModelValue);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception getting previous device model value for audit logging");
            }

            var modelProperty = new StateLite();
            modelProperty.Properties.Add("base-module#model-id", model);
            var changedProps = ProfileAndStateParserService.UpdateDeviceState(context, device.Id, modelProperty, userId);

            // The changed properties from the update are passed to group mapping for this device.
            GroupMappingsService.ExecuteGroupMappingDevice(device.Id, changedProps);

            var oldProperties = new Dictionary<string, string> { { "base-module#model-id", prevModelValue } };
            AuditLoggingService.DeviceUpdateProperties(device.Id, device.Name, action, modelProperty.Properties, oldProperties);

            Log.Information("Set model to {Model} for device {DeviceId}", model, device.Id);

            return true;
        }

        /// <summary>
        /// Returns null when the device type's profile is missing or lacks the key; FindById's
        /// result goes straight to GetProfile.
        /// </summary>
        private ProfileProperty GetPropertyFromDeviceProfile(IDevice device, string resourceKey)
        {
            var deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId);
            var profile = ProfileAndStateParserService.GetProfile(deviceType);
            if (profile == null || !profile.Properties.TryGetValue(resourceKey, out var profileProperty))
            {
                return null;
            }

            return profileProperty;
        }

        /// <summary>
        /// A null id list does nothing; otherwise each id is reported in turn, one awaited callback
        /// after another.
        /// </summary>
        private async Task TriggerActionResultCallbackAsync(ActionResultCallback callback, bool success, IEnumerable<int> deviceIds, IDeviceIdTracker tracker, string errMsg,
            GlobalActionResponseBagItem responseBag)
        {
            if(deviceIds == null)
                return;

            foreach (var deviceId in deviceIds)
            {
                await TriggerActionResultCallbackAsync(callback, success, deviceId, tracker, errMsg, responseBag);
            }
        }

        /// <summary>
        /// With no callback nothing happens, not even removal from the tracker. Otherwise the
        /// device is dropped from the tracker before delivery, so the handler's final report does
        /// not send it a second result. An optional response bag is attached, and any exception is
        /// logged and swallowed so one device's failure does not stop reports for the rest.
        /// </summary>
        private async Task TriggerActionResultCallbackAsync(ActionResultCallback callback, bool success, int deviceId, IDeviceIdTracker tracker, string errMsg, GlobalActionResponseBagItem responseBag)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                tracker.ForgetAsProcessed(deviceId);
                var context = new ActionResultContext(success, true, deviceId, errMsg);
                if (responseBag != null)
                {
                    context.Results.Add(responseBag);
                }
                await ActionResultTracker.TryDeliverActionResultAsync(callback, context);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to trigger an action callback for device id {DeviceId}, with result {Success}", deviceId, success);
            }
        }
    }
}
