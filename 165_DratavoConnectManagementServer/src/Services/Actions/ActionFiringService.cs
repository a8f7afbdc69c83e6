/*
 * Fires device actions that arrive from the UI, from device groups, from rules and from the action
 * scheduler. A UI request first checks the devices, the permissions on their device type and the
 * action inputs, then builds the action. An action that applies a configuration with workflows
 * goes to the workflow scheduler. Any other action goes through ExecuteActionAsync, which groups
 * the devices by type, converts the action for each type and hands each result to
 * ExecuteDeviceActionAsync. That method sends the action to stored-property handling, to global
 * actions or to the protocol adapters. Device id trackers are shared along the way: a step marks
 * an id as processed when it takes over that device, and the finally blocks report every id still
 * unprocessed to the callback as a failure.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.AuditLogging;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DeviceFirmware;
using Dratavo.Connect.ManagementServer.Services.DeviceGroups;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using Dratavo.Connect.ManagementServer.Services.LogicDistribution;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ManagementServer.Services.UiNotifications;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Connect.Telemetry;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.ManagementServer.Services.ActivityTracking;
using Device = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.Device;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;
using ActionSemanticType = Dratavo.Connect.SemanticEngine.Parser.ActionSemanticType;

namespace Dratavo.Connect.ManagementServer.Services.Actions;

/// <summary>
/// Keeps no per-request state. Its only field set after construction is WorkflowSchedulerService,
/// which Init assigns, so Init must run before any UI action whose configuration holds workflows.
/// </summary>
public class ActionFiringService : IActionFiringService, IDisposable
{
    /// <summary>
    /// Null when no telemetry service is supplied; StartUserActivityTracingIfRequired checks for
    /// this and then returns no tracing callback.
    /// </summary>
    private ActionFiringServiceTeleHub teleHub;
    private IBrowserNotificationService BrowserNotificationService { get; }
    private IDeviceActionFiringService DeviceActionFiringService { get; }
    private IDevicesDatabaseService DevicesDatabaseService { get; }
    private IActionConfigurationService ActionConfigurationService { get; }
    private IActionCreationService ActionCreationService { get; }
    private IGlobalActionFiringService GlobalActionFiringService { get; }
    private IGlobalActionService GlobalActionService { get; }
    private ISemanticEngineService SemanticEngineService { get; }
    private IProfileAndStateParserService ProfileAndStateParserService { get; }
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
    private IActionInputFileUpdater ActionInputFileUpdater { get; }
    private IDeviceGroupService DeviceGroupService { get; }
    private IRuleEngineStateManagementService RuleEngineStateManagementService { get; }
    private IProtocolAdaptersService ProtocolAdaptersService { get; }
    private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }

    private IAuditLoggingService AuditLoggingService { get; }
    private IMacrosService MacrosService { get; }
    private ICacheManager CacheManager { get; }
    private IActionScheduler ActionScheduler { get; }
    private IGroupMappingsService GroupMappingsService { get; }
    private IActionResultTracker ActionResultTracker { get; }
    private IDeviceFirmwareService DeviceFirmwareService { get; }
    private IAutoDiscoverDeviceService AutoDiscoverDeviceService { get; }
    /// <summary>
    /// Stays null until Init is called, because it is not among the constructor arguments.
    /// </summary>
    private IWorkflowSchedulerService WorkflowSchedulerService { get; set; }
    /// <summary>
    /// Wraps action result callbacks so that browser notifications go out for results;
    /// ExecuteActionAsync applies it before the certificate audit wrapper.
    /// </summary>
    private ActionBrowserNotificationHelper ActionBrowserNotificationHelper { get; }

    /// <summary>
    /// Wraps callbacks a second time so that results of certificate generation and deployment
    /// actions are written to the audit log.
    /// </summary>
    private CertificateGenerationAndDeploymentAuditLoggingHelper CertificateAuditLoggingHelper { get; }

    private static readonly Serilog.ILogger Log =
        Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Id of a UI action input that carries an action priority instead of a device argument.
    /// FireDeviceActionFromUIAsync reads its value and removes the input before the action is
    /// fired.
    /// </summary>
    public const string ActionInputIdToSetPriority = "406d2192-3a32-44d0-8a82-a9353adf5191";

    /// <summary>
    /// Stores the collaborators and builds both callback helpers over the same device cache manager
    /// returned by CacheManager.
    /// </summary>
    public ActionFiringService(
        IDevicesDatabaseService devicesDatabaseService,
        IActionConfigurationService actionConfigurationService,
        IActionCreationService actionCreationService,
        IGlobalActionFiringService globalActionFiringService,
        IGlobalActionService globalActionService,
        ISemanticEngineService semanticEngineService,
        IProfileAndStateParserService profileAndStateParserService,
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        IActionInputFileUpdater actionInputFileUpdater,
        IDeviceGroupService deviceGroupService,
        IDeviceActionFiringService deviceActionFiringService,
        IRuleEngineStateManagementService ruleEngineStateManagementService,
        IBrowserNotificationService browserNotificationService,
        IProtocolAdaptersService protocolAdaptersService,
        IUserRolesFilteringHelper userRolesFilteringHelper,
        ICacheManager cacheManager,
        IAuditLoggingService auditLoggingService,
        IMacrosService macrosService,
        IActionScheduler actionScheduler,
        IGroupMappingsService groupMappingsService,
        IActionResultTracker actionResultTracker,
        IAutoDiscoverDeviceService autoDiscoverDeviceService,
        IDeviceFirmwareService deviceFirmwareService,
        IActivityTrackingService activityTrackingService, IDeviceActivityRepeatsService deviceActivityRepeatsService,
        ITelemetryService telemetryService)
    {
        DevicesDatabaseService = devicesDatabaseService;
        ActionConfigurationService = actionConfigurationService;
        ActionCreationService = actionCreationService;
        GlobalActionFiringService = globalActionFiringService;
        GlobalActionService = globalActionService;
        SemanticEngineService = semanticEngineService;
        ProfileAndStateParserService = profileAndStateParserService;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        ActionInputFileUpdater = actionInputFileUpdater;
        DeviceGroupService = deviceGroupService;
        DeviceActionFiringService = deviceActionFiringService;
        RuleEngineStateManagementService = ruleEngineStateManagementService;
        BrowserNotificationService = browserNotificationService;
        ProtocolAdaptersService = protocolAdaptersService;
        UserRolesFilteringHelper = userRolesFilteringHelper;
        CacheManager = cacheManager;
        AuditLoggingService = auditLoggingService;
        MacrosService = macrosService;
        ActionScheduler = actionScheduler;
        GroupMappingsService = groupMappingsService;
        ActionResultTracker = actionResultTracker;
        AutoDiscoverDeviceService = autoDiscoverDeviceService;
        DeviceFirmwareService = deviceFirmwareService;
        // The null-conditional call leaves teleHub null when no telemetry service is injected.
        teleHub = telemetryService?.GetTelemetryHub<ActionFiringServiceTeleHub>("ActionFiringService");
        ActionBrowserNotificationHelper =
            new ActionBrowserNotificationHelper(BrowserNotificationService, CacheManager.GetCacheManagerDevice(), GlobalActionService);
        CertificateAuditLoggingHelper = new CertificateGenerationAndDeploymentAuditLoggingHelper(GlobalActionService, AuditLoggingService, CacheManager.GetCacheManagerDevice());
    }

    /// <summary>
    /// Registers ActionSchedulerHandlerAsync for action firing requests. Stored-property actions
    /// enqueued by ExecuteDeviceActionAsync come back through this handler, so without Init they
    /// are queued but never handled here.
    /// </summary>
    public void Init(IWorkflowSchedulerService workflowService)
    {
        this.WorkflowSchedulerService = workflowService;
        ActionScheduler.RegisterHandler(ActionSchedulerHandlerAsync, RequestTypeIds.ActionFiringRequest);
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Runs the scheduler's queued stored-property request by applying its value to the device
    /// state cache.
    /// </summary>
    private async Task ActionSchedulerHandlerAsync(IActionRequest container)
    {
        // The cast sits outside the try, so a request of any other type throws
        // InvalidCastException to the scheduler instead of being logged.
        ActionFiringActionRequest req = (ActionFiringActionRequest)container;

        // Errors from the state update are logged and not rethrown, so the scheduler does not see
        // them; the inner method's finally still reports unprocessed devices to the callback.
        try
        {
            await ExecuteDeviceStateUpdateRelatedActionAsync(req.Devices, req.Action, req.RuleId, req.ChainId,
                req.CollectData, req.UserId, req.Callback);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unexpected error during device state update");
        }
    }

    /// <summary>
    /// Passes ignoreActionConversion as true, so the rule's action goes out unchanged to every
    /// device type instead of being converted per type. The tracker starts with every device id,
    /// and ExecuteActionAsync reports any id left unprocessed.
    /// </summary>
    public async Task FireActionFromSequentialRuleAsync(IReadOnlyList<IDevice> devices, Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action,
        RuleRunCtxOptional ruleCtx, bool collectData, ActionResultCallback actionResultCallback)
    {
        ActionFiringRequest fireActionRequest
            = new(action,
                actionResultCallback,
                ActionResultTracker.GetTracker(devices.Select(x => x.Id)));

        await ExecuteActionAsync(true, devices, fireActionRequest, ruleCtx, collectData);
    }

    /// <summary>
    /// A null or empty id set returns at once. Otherwise a set-compliance-status action is built
    /// and run through the cached global action path with no callback, no user and collectData
    /// false. Exceptions are logged with the rule id and not rethrown.
    /// </summary>
    public async Task FireSetComplianceActionsFromRe2Async(HashSet<int> deviceIds, int? ruleId, ComplianceStatus compStatus, uint? chainId)
    {
        if (deviceIds == null || deviceIds.Count == 0)
        {
            return;
        }

        try
        {
            Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action = SetComplianceStatusActionBuilder.CreateAction(compStatus);

            Log.Debug("Rules {ruleId} firing action {S} for {DeviceIdsCount} devices...", ruleId, action.ToString(), deviceIds.Count);
            RuleRunCtxOptional ruleCtx = new(ruleId, chainId, null);

            await GlobalActionFiringService.ExecuteGlobalActionCached(deviceIds.ToList(), action, null, ruleCtx, false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Rule {ruleId} encountered an exception during execution of set compliance action", ruleId);
        }
    }

    /// <summary>
    /// Resolves the ids to active devices and throws if any id is missing, so the list overload
    /// only sees devices that exist.
    /// </summary>
    public async Task FireDeviceActionFromUIAsync(
        ApplicationDbContext context,
        int[] deviceIds,
        BrowserInputActionView inputAction,
        int userId,
        IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions,
        int? groupId = null)
    {
        List<IDevice> devices = ValidateAndGetDevicesForUIAction(context, deviceIds);
        await FireDeviceActionFromUIAsync(context, devices, inputAction, userId, userPermissions, groupId);
    }

    /// <summary>
    /// Main UI path. A null or empty device list does nothing at all: no validation, no firing and
    /// no audit entry.
    /// </summary>
    public async Task FireDeviceActionFromUIAsync(
        ApplicationDbContext context,
        IList<IDevice> devices,
        BrowserInputActionView inputAction,
        int userId,
        IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions,
        int? groupId = null)
    {
        IReadOnlyList<IWorkflowOperation> operations = null;
        if (devices?.Count > 0)
        {
            // A null action or action id throws before any lookup or permission check runs.
            EnsureActionNotEmpty(inputAction);

            // The device type comes from the first device only, so the permission check and input
            // validation assume all devices share that type.
            DeviceType deviceType = await ValidateDeviceType(context, devices, inputAction);
            // The parsed inputs keep only the first value of each input. The priority input is
            // still among them here, so it is validated and passed to action creation with the
            // rest.
            IReadOnlyDictionary<string, string> inputsParsed = ValidateActionInputs(context, inputAction, deviceType, userPermissions);
            // The action is created with an empty name from the action id and the parsed inputs; a
            // null result is logged and thrown as ArgumentNullException.
            Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action a =
                ActionCreationService.CreateAction(inputAction.Id, "", inputsParsed);
            if (a == null)
            {
                Log.Error("Failed to create action with Id = {InputActionId}", inputAction.Id);
                throw new ArgumentNullException(nameof(inputAction), "Could not create action");
            }

            // Example: a priority value of "2" becomes (Priorities)2. A missing or non-numeric
            // value keeps Low. The enum cast does not check the range, so "99" becomes
            // (Priorities)99. The input is then removed so the priority is not sent to the device
            // as an argument.
            if (inputAction.Inputs.TryGetValue(ActionInputIdToSetPriority, out var prioInput))
            {
                Priorities prio = Priorities.Low;
                if (int.TryParse(prioInput?.Values?.FirstOrDefault() ?? "", out int prioVal))
                {
                    prio = (Priorities)prioVal;
                }

                a.Priority = prio;
                a.Inputs.Remove(ActionInputIdToSetPriority);
            }

            // Passes a null rule id and the user id. The result is non-empty only when the action
            // applies a configuration whose id can be extracted and whose operation tree has
            // entries; the configuration name labels the enqueued workflow.
            operations = ExtractWorkflowsFromConfig(context, devices, a, null, userId, out int configId, out string configName);
            // May be null when telemetry is off or no activity starts; both branches accept a null
            // callback.
            ActionResultCallback callback = StartUserActivityTracingIfRequired(devices);
            // With workflows, every device is mapped to the same operation list and the whole
            // payload is enqueued once under the configuration name. Without them, the action is
            // fired directly with conversion enabled and a user-only rule context.
            if (operations?.Count > 0)
            {
                await WorkflowSchedulerService.EnqueueWorkflowAsync(
                    new ConfigurationRunByUser(userId, configName),
                    new PayloadReadOnly(devices.ToDictionary(d => d, d => operations)),
                    callback, default);
            }
            else
            {
                ActionFiringRequest fireActionRequest
                    = new(a, callback, ActionResultTracker.GetTracker(devices.Select(x => x.Id)));
                await ExecuteActionAsync(false, devices,
                    fireActionRequest,
                    new RuleRunCtxOptional(null, null, userId),
                    false);
            }

            // Runs only after firing has returned without an exception, and only writes an entry
            // when a group id was passed.
            UpdateAuditLoggingOnGroupAction(context, groupId, devices);
        }
    }

    /// <summary>
    /// Takes the group's device ids after filtering by the user's permissions. An empty group is
    /// still forwarded; it then resolves to no devices and the UI path fires nothing.
    /// </summary>
    public async Task FireGroupActionAsync(ApplicationDbContext context, int groupId, BrowserInputActionView inputAction, int userId,
        IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
    {
        var deviceIds = DeviceGroupService.GetDeviceIdsInGroupPermissionsFiltered(context, groupId).ToList();

        if (!deviceIds.Any())
            Log.Debug("Because no devices are in group {GroupId}, no actions will be executed", groupId);

        await FireDeviceActionFromUIAsync(context, deviceIds.ToArray(), inputAction, userId, userPermissions, groupId);
    }

    /// <summary>
    /// The error code for a missing action object and for a missing id is the same; only the
    /// argument name differs.
    /// </summary>
    private void EnsureActionNotEmpty(BrowserInputActionView inputAction)
    {
        if (inputAction == null)
        {
            throw new InvalidArgumentException(ErrorCode.NotFoundAction, nameof(inputAction));
        }

        if (inputAction.Id == null)
        {
            throw new InvalidArgumentException(ErrorCode.NotFoundAction, nameof(inputAction.Id));
        }
    }

    /// <summary>
    /// Looks up the type with its second argument false and gets the user's permissions per device.
    /// The check runs only when both lookups return something; otherwise the possibly null type is
    /// returned unchecked.
    /// </summary>
    private async ValueTask<DeviceType> ValidateDeviceType(ApplicationDbContext context, IList<IDevice> devices, BrowserInputActionView inputAction)
    {
        DeviceType deviceType = DeviceTypesInMemoryService.FindById(devices[0].DeviceTypeId, false);
        IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> devicePermDictionary
            = await UserRolesFilteringHelper.GetDevicePermissions(context, devices.Select(d => d.Id));

        if (deviceType != null && devicePermDictionary != null)
        {
            bool isSpecificAction = false;
            // Fails when any device has no permission entry or when the parser refuses the call.
            // With the first case the parser is skipped, isSpecificAction stays false and the
            // result is an unauthorized error.
            if (devices.Any(d => !devicePermDictionary.ContainsKey(d.Id))
                || !ProfileAndStateParserService.IsActionCallPermitted(deviceType, inputAction.Id,
                    devicePermDictionary.Values.ToList(), out isSpecificAction))
            {
                // The parser sets isSpecificAction when the action is missing from the type, so
                // that case becomes not found instead of unauthorized.
                if (isSpecificAction)
                {
                    throw new EntityNotFoundException(ErrorCode.NotFoundAction,
                        $"Failed to find device type action id '{inputAction.Id}' for device type '${deviceType.InternalId}'");
                }

                throw new ErrorHandling.Exceptions.UnauthorizedAccessException(ErrorCode.DeviceActionInsufficientUserPermissions,
                    "User does not have sufficient device action permissions to execute action " +
                    inputAction.Id);
            }
        }

        return deviceType;
    }

    /// <summary>
    /// Throws when the inputs dictionary is null. Inputs with null or empty value lists are
    /// dropped, and each kept input maps its id to its first value. Example: inputs a=["1","2"] and
    /// b=[] give {a:"1"}. Two inputs with the same id make ToDictionary throw ArgumentException.
    /// </summary>
    private Dictionary<string, string> ValidateActionInputs(ApplicationDbContext context, BrowserInputActionView inputAction, DeviceType deviceType,
        IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
    {
        if (inputAction.Inputs == null)
        {
            throw new InvalidArgumentException(ErrorCode.NotFoundAction, nameof(inputAction.Inputs));
        }

        Dictionary<string, string> inputsParsed = inputAction.Inputs.Values.ToList()
            .Where(c =>
                c.Values is { Count: > 0 })
            .ToDictionary(x => x.Id, x => x.Values[0]);

        // We do not know about all the workflows in the configuration, so we need to check it.
        if (ApplyConfigurationActionBuilder.TryToExtractConfigurationId(inputAction.Id,
            inputsParsed.Select(kv => (kv.Key, (IReadOnlyList<string>)[kv.Value])), out var subConfigId))
        {
            // Every workflow action reachable from the configuration is checked against the device
            // type with the user's permissions; the first invalid one rejects the whole request.
            foreach (WorkflowAction action in ActionConfigurationService.TraverseWorkflowActions(context, subConfigId))
            {
                Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action subAction = action.Action;
                // Workflow action inputs hold their values one level deeper, in Values.Value, so
                // the same first-value rule is applied through that property.
                Dictionary<string, string> subActionsParsed = subAction.Inputs.Values.ToList()
                    .Where(c =>
                        c.Values?.Value is { Count: > 0 })
                    .ToDictionary(x => x.Id, x => x.Values.Value[0]);

                // The error names the outer action, not the failing workflow action, together with
                // the device type id or "No Device Type".
                if (!ProfileAndStateParserService.IsValidActionCall(deviceType,
                        subAction.Id, subActionsParsed, userPermissions))
                {
                    throw new InvalidArgumentException(ErrorCode.DeviceInvalidActionInputError, nameof(inputAction),
                        "Invalid action '" + inputAction.Id + "' for deviceType '"
                                                         + (deviceType?.Id.ToString() ?? "No Device Type") + "'");
                }
            }
        }

        // Verify that actual accessed properties are used in action inputs.
        if (!ProfileAndStateParserService.IsValidActionCall(deviceType,
                inputAction.Id, inputsParsed, userPermissions))
        {
            throw new InvalidArgumentException(ErrorCode.DeviceInvalidActionInputError, nameof(inputAction),
                "Invalid action '" + inputAction.Id + "' for deviceType '"
                                                    + (deviceType?.Id.ToString() ?? "No Device Type") + "'");
        }

        return inputsParsed;
    }

    /// <summary>
    /// A null group id marks a device-level action and writes nothing. A group id that no longer
    /// resolves is logged as a warning and skipped without failing the action.
    /// </summary>
    private void UpdateAuditLoggingOnGroupAction(ApplicationDbContext context, int? groupId, IList<IDevice> devices)
    {
        // check if device group Id is null, if null this is not a group action
        if (!groupId.HasValue)
            return;
        IDeviceGroup group = DeviceGroupService.FindById(context, groupId.Value);
        if (group == null)
        {
            Log.Warning("Action was triggered on device group but cannot find group for audit logging");
            return;
        }

        AuditLoggingService.GroupActionPerformed(group, devices);
    }

    /// <summary>
    /// Null ids throw. Up to 10 missing ids are listed in the error, with the first one as the
    /// entity id. Example: ids [1,2,3] with only 1 found give "2,3". Duplicates raise the input
    /// count, but Except yields nothing for them, so [1,1] with 1 found does not throw.
    /// </summary>
    private List<IDevice> ValidateAndGetDevicesForUIAction(ApplicationDbContext context, int[] deviceIds)
    {
        if (deviceIds == null)
        {
            throw new InvalidArgumentException(ErrorCode.NotFoundDevice, nameof(deviceIds));
        }

        // Validation - verify that all devices in the list are valid.
        List<IDevice> devices = DevicesDatabaseService.FindActiveDevicesByIds(context, deviceIds);

        if (devices.Count < deviceIds.Count())
        {
            IEnumerable<int> processedDevices = devices.Select(d => d.Id);
            int[] invalidDevices = deviceIds.Except(processedDevices).Take(10).ToArray();
            if (invalidDevices.Length > 0)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundDevice, invalidDevices[0],
                    "Invalid device ids (top 10 ids): '" +
                    string.Join(",", invalidDevices) + "'");
            }
        }

        return devices;
    }

    /// <summary>
    /// Sets the out values to 0 and null first, so callers get defaults whenever no configuration
    /// is found. The validation step may throw, and returns an empty list when there are no
    /// devices.
    /// </summary>
    private IReadOnlyList<IWorkflowOperation> ExtractWorkflowsFromConfig(ApplicationDbContext context, IEnumerable<IDevice> devices,
        Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action,
        int? ruleId, int? userId, out int configurationId, out string configurationName)
    {
        configurationId = default;
        configurationName = null;
        if (ValidateForConfigForExtractionExtractDeviceTypeIds(devices, action, ruleId, userId).Count == 0)
        {
            return [];
        }

        // Only an apply-configuration action yields an id. Its operation tree is loaded with a
        // null third argument, and the configuration name is set as an out value.
        if (ApplyConfigurationActionBuilder.TryToExtractConfigurationId(action, out configurationId))
        {
            return ActionConfigurationService.GetWorkflowOperationTree(context, configurationId, null, out configurationName);
        }

        return [];
    }

    /// <summary>
    /// Despite its name, it returns every device's type id, not a distinct set, with -1 standing in
    /// for a device without a type.
    /// </summary>
    private List<int> ValidateForConfigForExtractionExtractDeviceTypeIds(IEnumerable<IDevice> devices,
        Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, int? ruleId, int? userId)
    {
        // Needs devices, an action and at least one of a rule id or a user id, or it throws
        // ArgumentNullException named "actionInputs".
        if (devices == null || action == null || (!ruleId.HasValue && !userId.HasValue))
        {
            throw new ArgumentNullException("actionInputs", "Mandatory action parameters are missing");
        }

        // An empty device sequence is logged and returns an empty list, which makes the caller
        // skip configuration extraction.
        if (!devices.Any())
        {
            Log.Debug("No devices to execute an action: {ActionId} triggered by userId: {UserId} or ruleId: {RuleId}", action.Id, userId, ruleId);
            return [];
        }

        List<int> deviceTypeIds = devices.Select(d => d.DeviceTypeId ?? -1).ToList();

        // Throws when any listed type is inactivated, so one device of such a type blocks the
        // whole request. The -1 entries are passed as they are.
        if (DeviceTypesInMemoryService.HaveAnyInactivatedType(deviceTypeIds))
        {
            Log.Error("Fired device action for the inactivated device type");
            throw new InvalidStateException(ErrorCode.DeviceInactivatedDeviceType, "Fired device action for the inactivated device type");
        }

        return deviceTypeIds;
    }

    /// <summary>
    /// Converts an action per device type and executes it. The caller's tracker is emptied as each
    /// group is handed to ExecuteDeviceActionAsync with a fresh tracker, so results are reported by
    /// the inner call and the finally here only reports what was never handed on.
    /// </summary>
    private async Task ExecuteActionAsync(bool ignoreActionConversion, IEnumerable<IDevice> devices,
        ActionFiringRequest firingRequest, RuleRunCtxOptional ruleCtx, bool collectData)
    {
        var idTracker = firingRequest.IdTracker;
        string exceptionMessage = null;

        try
        {
            var deviceIds = devices.Select(x => x.Id);
            // Both helpers may replace the callback with a wrapping one. The certificate helper
            // wraps the browser helper's result, and the wrapped callback is stored back on the
            // request so every later delivery goes through both.
            firingRequest.ActionResultCallback = ActionBrowserNotificationHelper.SubscribeForResultsIfRequired(
                SubscriptionUseCases.ActionFiringService, firingRequest.Action, firingRequest.ActionResultCallback, deviceIds, ruleCtx.UserId);
            firingRequest.ActionResultCallback = CertificateAuditLoggingHelper.SubscribeForResultsIfRequired(firingRequest.Action,
                false, ruleCtx.UserId, firingRequest.ActionResultCallback, deviceIds);

            // Global actions skip grouping and conversion and go straight to device execution with
            // the original tracker.
            if (GlobalActionService.IsGlobalAction(firingRequest.Action))
            {
                await ExecuteDeviceActionAsync(devices, firingRequest, ruleCtx, collectData);
                return;
            }

            Dictionary<int, List<IDevice>> devicesGroupedByType
                = new Dictionary<int, List<IDevice>>();

            foreach (IDevice device in devices)
            {
                // DeviceTypeId.Value throws InvalidOperationException for a device without a type,
                // so every device reaching this point must have a type id.
                if (!devicesGroupedByType.TryGetValue(device.DeviceTypeId.Value, out List<IDevice> devicesInGroup))
                {
                    devicesInGroup = new List<IDevice>();
                    devicesGroupedByType.Add(device.DeviceTypeId.Value, devicesInGroup);
                }

                devicesInGroup.Add(device);
            }

            var actionsToExecuteGroupedByType = new Dictionary<int, ActionFiringStructure>();
            // Rule-sequence path: each type gets one structure holding the unchanged action and
            // all devices of that type.
            if (ignoreActionConversion)
            {
                foreach (var deviceByTypeGroup in devicesGroupedByType)
                {
                    ActionFiringStructure actionFiring = new ActionFiringStructure();

                    actionFiring.DeviceTypeId = deviceByTypeGroup.Key;
                    actionFiring.Add(firingRequest.Action, deviceByTypeGroup.Value);
                    actionsToExecuteGroupedByType.Add(deviceByTypeGroup.Key, actionFiring);
                }
            }
            else
            {
                // Loads every distinct type once. A type id with no loaded type leaves deviceType
                // null for that group when it is passed to ConvertAction.
                Dictionary<int, DeviceType> deviceTypes = DeviceTypesInMemoryService
                    .FindByIds(devicesGroupedByType.Keys).ToDictionary(x => x.Id, x => x);

                foreach (var devicesGroup in devicesGroupedByType)
                {
                    // A conversion that returns false skips only this type. Its devices get a
                    // failure result (which also marks them processed), and a browser notification
                    // when no rule fired the action.
                    deviceTypes.TryGetValue(devicesGroup.Key, out DeviceType deviceType);
                    // Convert action.
                    if (!ConvertAction(firingRequest.Action, deviceType, devicesGroup.Value, out ActionFiringStructure convertedActionStruct, out string skipReason))
                    {
                        Log.Information("Skipping execution of action: {FiringRequestAction} for device type {DeviceTypeInternalId}. Reason: {SkipReason}",
                            firingRequest.Action, deviceType.InternalId, skipReason);
                        await TryDeliverActionResultAsync(firingRequest.ActionResultCallback, idTracker, devicesGroup.Value, false,
                            $"Skipping execution of action: {firingRequest.Action} for device type {deviceType.InternalId}. Reason: {skipReason}");

                        if (!ruleCtx.RuleId.HasValue)
                        {
                            SendActionFailedBrowserNotifications(devicesGroup.Value, firingRequest.Action, ruleCtx.UserId,
                                ErrorCode.DeviceActionExecutionActionConversionFailed, skipReason);
                        }

                        continue;
                    }

                    // ConvertAction sets DeviceTypeId from the type, so the key matches the group
                    // key used in the loop below.
                    actionsToExecuteGroupedByType.Add(convertedActionStruct.DeviceTypeId, convertedActionStruct);
                    skipReason = null;
                }
            }

            foreach (var devicesGroupByType in devicesGroupedByType)
            {
                // Types skipped during conversion, and types whose structure has no actions, are
                // passed over. Any of their ids still on the tracker are reported in the finally.
                if (!actionsToExecuteGroupedByType.TryGetValue(devicesGroupByType.Key, out ActionFiringStructure actionsToExecute)
                    || actionsToExecute.ActionsForDevices.Count == 0)
                {
                    continue;
                }

                // One converted action can cover several devices. Example: five devices whose
                // property values split them into two keys give two requests, with three and two
                // devices.
                foreach (var actionWDevices in actionsToExecute.ActionsForDevices)
                {
                    var deviceIdsForAction = actionWDevices.Value.Select(x => x.Id);
                    // Marks the devices as handed on before the inner call, so a failure inside it
                    // is reported through the new tracker and not twice through this one.
                    idTracker.ForgetAsProcessed(deviceIdsForAction);

                    ActionFiringRequest executionRequest = new ActionFiringRequest(
                        actionWDevices.Key,
                        firingRequest.ActionResultCallback,
                        ActionResultTracker.GetTracker(deviceIdsForAction));

                    await ExecuteDeviceActionAsync(actionWDevices.Value, executionRequest, ruleCtx, collectData);
                }
            }
        }
        catch (Exception ex)
        {
            // Keeps the message so the finally can add it to the failure text for unprocessed
            // devices; the exception is still rethrown.
            exceptionMessage = ex.Message;
            throw;
        }
        finally
        {
            await HandleNotProcessedDevicesAsync(firingRequest.ActionResultCallback, idTracker, exceptionMessage);
        }
    }

    /// <summary>
    /// Returns false with a reason when the action or one of its inputs does not exist for the
    /// type. It throws when an inherited action cannot be mapped or converted. Otherwise it fills
    /// the structure with one or more action-to-devices entries for the type.
    /// </summary>
    public bool ConvertAction(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, DeviceType deviceType, IList<IDevice> devices,
        out ActionFiringStructure convertedActionStruture, out string skipReason)
    {
        convertedActionStruture = new ActionFiringStructure();
        convertedActionStruture.DeviceTypeId = deviceType.Id;
        skipReason = null;

        // Global actions need no per-type form, so all devices share the action as it is.
        if (GlobalActionService.IsGlobalAction(action))
        {
            // This is a global action just return it.
            convertedActionStruture.Add(action, devices);
            return true;
        }

        Dictionary<string, Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action> allProfileActions =
            DeviceTypesInMemoryService.GetDeviceProfileActions(deviceType.Id).ToDictionary(x => x.Id);

        // Checks the action and its inputs against this type's profile actions, with no rule id,
        // so the message shows an empty rule id.
        if (!VerifyActionAndInputs(allProfileActions, action, deviceType, null, out string message))
        {
            Log.Information(message);
            skipReason = message;
            return false;
        }

        // Lets see if this action from the profile.
        if (!allProfileActions.TryGetValue(action.Id, out Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action profileAction))
        {
            throw new InvalidArgumentException(ErrorCode.NotFoundAction, nameof(profileAction),
                $"Failed to find device type action id '{action.Id}' and name '{action.Name}' for device type '${deviceType.InternalId}'");
        }

        // Only an inherited action that declares a conversion is translated. Any other action
        // takes the branch that copies input values onto the profile action.
        if (profileAction.IsInherited && profileAction.HasConversion)
        {
            // The semantic engine maps the inherited action id to this type's specific action id.
            // A missing mapping, or a specific id absent from the profile, throws instead of
            // skipping the type.
            if (!SemanticEngineService.TryGetSpecificActionId(deviceType.InternalId, profileAction.Id,
                    out string specificProfileActionId))
            {
                Log.Error("Failed to find the corresponding specific action for inherited action {ProfileActionId} from semantic engine.",
                    profileAction.Id);
                throw new InvalidArgumentException(ErrorCode.DeviceActionExecutionActionConversionFailed, nameof(profileAction),
                    "Failed to find the corresponding specific action for inherited action " +
                    profileAction.Id +
                    " from semantic engine.");
            }

            if (!allProfileActions.TryGetValue(specificProfileActionId, out Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action specificProfileAction))
            {
                Log.Error("Failed to find profile action {SpecificProfileActionId} in profile", specificProfileActionId);
                throw new EntityNotFoundException(ErrorCode.NotFoundAction, nameof(specificProfileActionId),
                    "Failed to find profile action " + specificProfileActionId +
                    " in profile");
            }

            // Defaults are filled from the device only when exactly one device is targeted, since
            // with several devices no single device's values apply.
            if (devices.Count == 1)
            {
                ProfileAndStateParserService.SetProfileActionWithDefaultValues(devices[0], specificProfileAction);
            }

            // Conversion per device runs only when the specific action uses device properties and
            // the engine returns the properties that the inherited action's arguments depend on.
            if (SemanticEngineService.ActionUseDevicePropertyConversion(deviceType.InternalId, specificProfileActionId)
                    && SemanticEngineService.TryGetDevicePropertyArgConversionInputs(deviceType.InternalId, profileAction.Id,
                        action, out IEnumerable<string> affectedDeviceProperties))
            {
                ManagementServer.Cache.ICacheManagerDevice cacheManagerDevice = CacheManager.GetCacheManagerDevice();
                foreach (IDevice device in devices)
                {
                    Dictionary<string, string> devicePropValues = new Dictionary<string, string>();
                    string devicePropKey;
                    foreach (string affectedDeviceProperty in affectedDeviceProperties)
                    {
                        // A property missing from the cache falls back to the property's type
                        // default. It throws when the property has no metadata or no default,
                        // which fails the whole conversion for the type.
                        if (!cacheManagerDevice.TryGetDeviceProp_Legacy(device.Id, affectedDeviceProperty, out string deviceValue))
                        {
                            ProfileProperty deviceProperty = DeviceTypesInMemoryService.GetDeviceTypePropertyByName(deviceType.Id,
                                affectedDeviceProperty).FirstOrDefault();
                            if (deviceProperty == null)
                            {
                                Log.Error("Could not find device state property value or metadata about property {Property}", affectedDeviceProperty);
                                throw new InvalidArgumentException(ErrorCode.DeviceActionExecutionActionConversionFailed, nameof(profileAction),
                                    "Could not find device state property value or metadata about property " + affectedDeviceProperty);
                            }

                            if (string.IsNullOrEmpty(deviceProperty.Type.DefaultValue))
                            {
                                Log.Error("Could not find device state property value or a default value for device state property {Property}",
                                    affectedDeviceProperty);
                                throw new InvalidArgumentException(ErrorCode.DeviceActionExecutionActionConversionFailed, nameof(profileAction),
                                    "Could not find device state property value or a default value for device state property " +
                                    affectedDeviceProperty);
                            }

                            Log.Warning("Using default value {TypeDefaultValue} for device state property {Property}", deviceProperty.Type.DefaultValue,
                                affectedDeviceProperty);
                            deviceValue = deviceProperty.Type.DefaultValue;
                        }

                        // TryAdd keeps the first value if a property name appears twice in the
                        // affected list.
                        devicePropValues.TryAdd(affectedDeviceProperty, deviceValue);
                    }

                    // The key is built from all property values, so devices with identical values
                    // for every affected property share one key.
                    devicePropKey = devicePropValues.ToCommaSeparated();

                    // Example: if devices A and B both read the same values, A is converted and B
                    // is added to A's action without converting again.
                    if (convertedActionStruture.DoesKeyExist(devicePropKey))
                    {
                        convertedActionStruture.AddDeviceToActionByKey(devicePropKey, device);
                        continue;
                    }

                    // Any conversion error, including the FailedOperationException below, is
                    // rethrown as InvalidArgumentException with the original message and the
                    // conversion-failed code.
                    try
                    {
                        if (!SemanticEngineService.TryConvertInheritedActionBasedOnDeviceProperties(deviceType.InternalId,
                                devicePropValues,
                                action,
                                specificProfileAction,
                                out var converted))
                        {
                            throw new FailedOperationException(ErrorCode.DeviceActionExecutionActionConversionFailed,
                                $"Failed to convert action id '{action.Id}' and name '{action.Name}'");
                        }

                        convertedActionStruture.AddActionAndKey(converted, devicePropKey);
                        convertedActionStruture.AddDeviceToActionByKey(devicePropKey, device);
                    }
                    catch (Exception exception)
                    {
                        throw new InvalidArgumentException(ErrorCode.DeviceActionExecutionActionConversionFailed, nameof(profileAction),
                            exception.Message);
                    }
                }
            }
            else
            {
                // Without device-property conversion, one converted action serves every device of
                // the type.
                if (!SemanticEngineService.TryConvertInheritedAction(deviceType.InternalId, action, specificProfileAction,
                        out var convertedAction))
                {
                    throw new FailedOperationException(ErrorCode.DeviceActionExecutionActionConversionFailed,
                        $"Failed to convert action id '{action.Id}' and name '{action.Name}'");
                }

                // The converted action takes the inherited profile action's name.
                convertedAction.Name = profileAction.Name;
                convertedActionStruture.Add(convertedAction, devices);
            }
        }
        else
        {
            // Writes the fired action's input values onto the profile action for each input key
            // the fired action carries. The indexer expects each key to exist in the profile
            // action's inputs.
            action.Inputs.ToList()
                .ForEach(c =>
                {
                    profileAction.Inputs[c.Key].Values = c.Value.Values;
                });

            // The profile's own priority wins. The fired action's priority is used only when the
            // profile action has none, while the data-collection flag always comes from the fired
            // action.
            profileAction.Priority = profileAction.Priority ?? action.Priority;
            profileAction.IsDataCollection = action.IsDataCollection;
            convertedActionStruture.Add(profileAction, devices);
        }

        return true;
    }

    /// <summary>
    /// Method used exclusively for updating device/internet state on device states that trigger resource change
    /// </summary>
    /// <param name="devices">Devices to update</param>
    /// <param name="action">Action to execute</param>
    /// <param name="ruleId">Optional Rule Id of the firing rule.</param>
    /// <param name="userId">User id that triggered the event/rule, null if was rule.</param>
    private async Task ExecuteDeviceStateUpdateRelatedActionAsync(IEnumerable<IDevice> devices,
        Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action,
        int? ruleId, uint? chainId, bool collectData, int? userId, ActionResultCallback callback)
    {
        // The tracker starts with every device. Each device is marked processed only when its
        // success result is delivered.
        var deviceIds = devices.Select(x => x.Id).ToList();
        IDeviceIdTracker idTracker = ActionResultTracker.GetTracker(deviceIds);

        try
        {
            // Find the current state
            Dictionary<int, Dictionary<string, string>> stateValuesBeforeUpdate = CacheManager.GetCacheManagerDevice()
                .GetDeviceStatesCopy(deviceIds)
                .ToDictionary(kvp => kvp.Key,
                    kvp => kvp.Value.Properties.Where(prop => prop.Key == action.Id).ToDictionary());

            // Rule-fired updates get RuleAlert, plus DataCollection when requested. User-fired
            // updates get UserAction, and collectData is ignored for them.
            TransactionEngine.Communication.ActionTrackingFlag flags =
                TransactionEngine.Communication.ActionTrackingFlag.None;

            if (ruleId.HasValue)
            {
                flags = TransactionEngine.Communication.ActionTrackingFlag.RuleAlert;
                if (collectData)
                {
                    flags |= TransactionEngine.Communication.ActionTrackingFlag.DataCollection;
                }
            }
            else
            {
                flags = TransactionEngine.Communication.ActionTrackingFlag.UserAction;
            }

            // One successful response and one batch transaction id are shared by all devices in
            // the call and go to the rule engine and to user notifications.
            var actionResponse = new TransactionEngine.Communication.ActionResponse
            {
                ActionId = action.Id,
                Priority = action.Priority,
                ActionName = action.Name,
                Success = true,
                ActionTrackingInfo = new TransactionEngine.Communication.ActionTrackingInfo
                {
                    RuleId = ruleId,
                    ChainId = chainId,
                    UserId = userId,
                    ActionTrackingFlag = flags
                },
                BatchTransactionId = RequestIdHelper.GetNextRequestId()
            };
            // Adapters, instances and protocols are looked up once for the whole batch and indexed
            // by device later.
            var protocolAdapters = ProtocolAdaptersService.GetProtocolAdapterCachedCollection(devices.Select(x => x.ProtocolAdapterId));
            var protocolInstances = ProtocolAdaptersService.GetProtocolInstanceCachedCollection(devices.Select(x => x.ProtocolInstanceId));
            var protocols = ProtocolAdaptersService.GetProtocolCachedCollection(devices.Select(x => x.ProtocolId));

            // The stored value is the first value of the first input in the dictionary's
            // enumeration order; a missing input or value leaves it null.
            ActionInput fileNameActionInput = action.Inputs.Values.FirstOrDefault();
            string fileName = fileNameActionInput?.Values.Value.FirstOrDefault();
            var devicesWithDeviceTypeId = devices.Where(x => x.DeviceTypeId != null);
            var deviceTypeIds = devicesWithDeviceTypeId.Select(x => x.DeviceTypeId!.Value);
            var deviceTypes = DeviceTypesInMemoryService.FindByIds(deviceTypeIds);

            // Macros are analyzed once. When any are present they are resolved per device, so each
            // device can store a different value.
            IMacroProbe macroProbe = MacrosService.AnalyzeString(fileName ?? string.Empty);

            foreach (var device in devices)
            {
                // A failure for one device is logged and does not stop the loop. That device stays
                // unprocessed and receives a failure result in the finally.
                try
                {
                    string macroResolvedFileName = macroProbe.HasMacros
                        ? await macroProbe.ResolveMacrosForDeviceAsync(device.Id)
                        : fileName;

                    StateLite updatedState = new StateLite();
                    // The state property that gets the value is named by the action id.
                    updatedState.Properties[action.Id] = macroResolvedFileName;

                    // Only the properties that actually changed feed group mappings, the firmware
                    // check and the rule engine, in that order.
                    HashSet<string> changedStateProps
                        = CacheManager.GetCacheManagerDevice().UpdateDeviceState(device.Id, updatedState.Properties, null, userId);

                    GroupMappingsService.ExecuteGroupMappingDevice(device.Id, changedStateProps);
                    DeviceFirmwareService.CheckNewFirmwareForDevice(device.Id, device.DeviceTypeId, changedStateProps);

                    await RuleEngineStateManagementService.IncomingStateUpdateAsync(device.Id, device.Name, actionResponse, updatedState, changedStateProps);

                    // Notify the item that the action was sent
                    if (userId.HasValue)
                    {
                        // The indexers expect every device's adapter, instance and protocol ids to
                        // be present in the cached collections.
                        ProtocolAdapter protocolAdapter = protocolAdapters[device.ProtocolAdapterId];
                        ProtocolInstance protocolInstance = protocolInstances[device.ProtocolInstanceId];
                        ProtocolDefinition protocol = protocols[device.ProtocolId];

                        BrowserNotificationService.SendDeviceActionResponseNotification(actionResponse, device.Id, device.Name,
                            deviceTypes.FirstOrDefault(x => x.Id == device.DeviceTypeId)?.Name,
                            Device.GetProtocolAdapterName(protocolAdapter, protocolInstance), protocol?.Name,
                            Device.GetProtocolInstanceName(protocolInstance),
                            actionResponse.BatchTransactionId.Value, actionResponse.ActionTrackingInfo.UserId);

                        // Add audit logging for actions
                        stateValuesBeforeUpdate.TryGetValue(device.Id, out Dictionary<string, string> propertiesBeforeChanges);
                        AuditLoggingService.DeviceUpdateProperties(device.Id, device.Name, action,
                            updatedState.Properties, propertiesBeforeChanges,
                            userId);
                    }

                    // Delivers success and marks this one device processed.
                    await TryDeliverActionResultAsync(callback, idTracker: idTracker, devices: [device], success: true, errorMsg: null);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to update device state for device {DeviceId}", device.Id);
                }
            }
        }
        finally
        {
            // Passes no exception message, so devices that failed get the generic failure text.
            await HandleNotProcessedDevicesAsync(callback, idTracker, null);
        }
    }

    /// <summary>
    /// Sends one action to a set of devices and owns result reporting for them. lastProbeTime is
    /// taken once, at the start, and written as the last connection check time of every device that
    /// is not sent the action.
    /// </summary>
    private async Task ExecuteDeviceActionAsync(IEnumerable<IDevice> devices,
        ActionFiringRequest firingRequest, RuleRunCtxOptional ruleCtx,
        bool collectData)
    {
        var idTracker = firingRequest.IdTracker;
        var action = firingRequest.Action;
        ActionResultCallback callback = firingRequest.ActionResultCallback;
        string exceptionMessage = null;
        DateTimeOffset lastProbeTime = DateTimeOffset.Now;

        try
        {
            // Stored-property actions are queued for ActionSchedulerHandlerAsync, which builds its
            // own tracker over the same devices and uses the same callback. That is why this
            // tracker is emptied first: the ids are not reported twice.
            if (action.Id.StartsWith(GlobalConstants.StoredPropertyPrefix))
            {
                ActionFiringActionRequest request = new ActionFiringActionRequest(devices, action, callback, ruleCtx, collectData);
                idTracker.ForgetAsProcessedAll();
                await ActionScheduler.EnqueueAsync(request);
                return;
            }

            // Global actions are handed over as a whole, together with result reporting, so the
            // tracker is emptied first.
            if (GlobalActionService.IsGlobalAction(action))
            {
                idTracker.ForgetAsProcessedAll();
                await GlobalActionFiringService.ExecuteGlobalAction(devices, action, callback, ruleCtx, collectData);
                return;
            }

            // Approved, non-deleted devices feed the log count, the before-state snapshot and the
            // audit entry written when a file input fails.
            List<IDevice> activeDevices = devices.Where(x => x.Approved && !x.Deleted).ToList();
            Log.Information("ExecuteDeviceAction {ActionId} on {Count} active devices...", action.Id,
                        activeDevices.Count);

            bool startedByRule = ruleCtx.RuleId.HasValue;
            Dictionary<int, Dictionary<string, string>> stateValuesBeforeUpdate = new Dictionary<int, Dictionary<string, string>>();

            // The before-state snapshot is taken only for user-fired actions, and only for
            // properties named by the inputs' resource references; it is used only for auditing.
            if (!startedByRule)
            {
                var affectedDeviceProperties = action.Inputs
                    .Where(kvp => kvp.Value?.ResourceReference != null)
                    .Select(kvp => kvp.Value.ResourceReference).ToList();

                if (affectedDeviceProperties.Count > 0)
                {
                    var deviceIds = activeDevices.Select(x => x.Id).ToList();
                    // fetch cached device state before the stateUpdate
                    IDictionary<int, StateLite> deviceCurrentStates = CacheManager.GetCacheManagerDevice()
                        .GetDeviceStatesCopy(deviceIds);
                    // collect the values from the device state of the provided list previousProperties
                    stateValuesBeforeUpdate = deviceCurrentStates
                        .ToDictionary(kvp => kvp.Key,
                            kvp => kvp.Value.Properties
                                .Where(prop => affectedDeviceProperties.Contains(prop.Key))
                                .ToDictionary());
                }
            }

            (ErrorCode? fileInputErrorCode, string fileInputErrorMessage) =
                await ActionInputFileUpdater.UpdateFileRelatedActionInputsCheckAvailabilityAsync(action);

            // When a file input fails and a rule fired the action, an exception is thrown, and the
            // finally reports every device with that message. A user-fired action is instead
            // audited, the devices' check time is updated, the user is notified and the method
            // returns; the finally then reports all devices as failed.
            if (fileInputErrorCode.HasValue)
            {
                Log.Warning("Action input of type file is not available or is invalid. Action: {Action1}", action);

                if (startedByRule)
                {
                    throw new Exception(fileInputErrorMessage);
                }

                AuditLoggingService.DevicePerformAction(action, activeDevices, stateValuesBeforeUpdate);

                foreach (var device in devices)
                {
                    CacheManager.GetCacheManagerDevice()
                        .UpdateDeviceState(device.Id, null,
                            new SyntheticDTO { LastConnectionCheckTime = lastProbeTime },
                            ruleCtx.UserId);
                }

                SendActionFailedBrowserNotifications(devices.ToList(), action, ruleCtx.UserId,
                    fileInputErrorCode.Value, fileInputErrorMessage);

                return;
            }

            // Firing actions by device type
            Dictionary<int, List<IDevice>> devicesByType = new Dictionary<int, List<IDevice>>();

            // Uses the null-forgiving operator and .Value, so a device without a type throws here.
            foreach (var singleDevice in devices)
            {
                if (!devicesByType.TryGetValue(singleDevice.DeviceTypeId!.Value, out var devicesOfType))
                {
                    devicesOfType = new List<IDevice>();
                    devicesByType.Add(singleDevice.DeviceTypeId!.Value, devicesOfType);
                }

                devicesOfType.Add(singleDevice);
            }

            List<IDevice> deviceForExecutions = new List<IDevice>();
            foreach (var (deviceTypeId, devicesUnderType) in devicesByType)
            {
                // Each type's profile is checked on its own, so one type that lacks the action or
                // an input does not block devices of other types.
                DeviceType deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId);
                Dictionary<string, Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action> allProfileActions
                    = DeviceTypesInMemoryService.GetDeviceProfileActions(deviceTypeId).ToDictionary(x => x.Id);

                if (VerifyActionAndInputs(allProfileActions, action, deviceType, ruleCtx.RuleId, out string skipReason))
                {
                    deviceForExecutions.AddRange(devicesUnderType);
                }
                else
                {
                    // Skipped devices get a failure result straight from the result tracker. Their
                    // check time is updated, and then they are marked processed so the finally
                    // does not report them again.
                    Log.Information(skipReason);
                    if (callback != null)
                    {
                        foreach (var device in devicesUnderType)
                        {
                            await ActionResultTracker.TryDeliverActionResultAsync(callback,
                                new ActionResultContext(false, true, device.Id, skipReason, null));
                        }
                    }

                    foreach (var device in devicesUnderType)
                    {
                        CacheManager.GetCacheManagerDevice().UpdateDeviceState(device.Id, null,
                            new SyntheticDTO { LastConnectionCheckTime = lastProbeTime },
                            ruleCtx.UserId);
                    }

                    idTracker.ForgetAsProcessed(devicesUnderType.Select(x => x.Id));
                }
            }

            // Devices without a protocol instance are only reported to a user who fired the
            // action. This step does not remove them from the execution list.
            HandleDevicesWithNullProtocolInstances(action, deviceForExecutions, ruleCtx.UserId, startedByRule);
            var deviceIdsForExecution = deviceForExecutions.Select(d => d.Id).ToList();
            // From here on, results for these devices are expected through the callback passed to
            // the adapter sender, so the tracker gives them up.
            idTracker.ForgetAsProcessed(deviceIdsForExecution);

            // Package deployment adds the auto-discover firmware callback for these devices on top
            // of the existing callback.
            if (action.ActionSemanticType.HasFlag(ActionSemanticType.DeployPackage))
            {
                callback = ActionResultCallback.Subscribe(callback, deviceIdsForExecution,
                    AutoDiscoverDeviceService.FirmwareUpdateAutoDiscoverCallbackAsync);
            }

            await DeviceActionFiringService.SendDeviceActionToPAAsync(
                action,
                callback,
                deviceIdsForExecution,
                ruleCtx,
                collectData,
                false,
                false);

            // Audit entries for the action, and for any file store files it carries, are written
            // only for user-fired actions, after sending.
            if (!startedByRule)
            {
                AuditLoggingService.DevicePerformAction(action, deviceForExecutions, stateValuesBeforeUpdate);

                if (IsActionIncludeFileStoreFile(action, out IList<string> fsFileNames))
                {
                    AuditLoggingService.FsFileSentByDeviceAction(deviceForExecutions, fsFileNames);
                }
            }
        }
        catch (Exception ex)
        {
            exceptionMessage = ex.Message;
            throw;
        }
        finally
        {
            // Devices still unprocessed after an error or an early return get the probe time with
            // no user, and then a failure result.
            foreach (var deviceId in idTracker.NotProcessedIds)
            {
                CacheManager.GetCacheManagerDevice()
                    .UpdateDeviceState(deviceId, null,
                        new SyntheticDTO { LastConnectionCheckTime = lastProbeTime },
                        null);
            }
            await HandleNotProcessedDevicesAsync(callback, idTracker, exceptionMessage);
        }
    }

    /// <summary>
    /// Sends a gateway-not-ready error only when a user fired the action outside a rule; otherwise
    /// nothing happens.
    /// </summary>
    private void HandleDevicesWithNullProtocolInstances(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action,
        IReadOnlyList<IDevice> devices, int? userId, bool associatedWithRule)
    {
        var devicesWithNullProtocolInstances = devices.Where(x => !x.ProtocolInstanceId.HasValue).ToList();
        if (devicesWithNullProtocolInstances.Count == 0)
        {
            return;
        }

        if (userId.HasValue && !associatedWithRule)
        {
            SendActionFailedBrowserNotifications(devicesWithNullProtocolInstances, action,
                userId.Value, ErrorCode.ProtocolGatewayNotReady, "Protocol gateway is unreachable");
        }
    }

    /// <summary>
    /// Groups devices by adapter id and device type id and sends one error notification per group.
    /// Example: 12 devices of a type named Sensor read "Sensor (12)", while 3 devices read as their
    /// names joined by commas.
    /// </summary>
    private void SendActionFailedBrowserNotifications(IReadOnlyList<IDevice> devices, Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action,
        int? userId, ErrorCode errorCode, string errorMessage)
    {
        // Only devices with a type id are used for the type lookup; a group without a type gets a
        // null type name.
        var devicesByType = devices.Where(x => x.DeviceTypeId!.HasValue).Select(x => x.DeviceTypeId!.Value);
        IReadOnlyList<DeviceType> deviceTypes = DeviceTypesInMemoryService.FindByIds(devicesByType);
        var devicesByTypeAndAdapter = new Dictionary<(int? adapterId, int? devTypeId), List<IDevice>>();

        foreach (var device in devices)
        {
            (int? adapterId, int? devTypeId) key = (device.ProtocolAdapterId, device.DeviceTypeId);

            if (!devicesByTypeAndAdapter.TryGetValue(key, out List<IDevice> devList))
            {
                devList = new List<IDevice>();
                devicesByTypeAndAdapter.Add(key, devList);
            }

            devList.Add(device);
        }

        foreach (var deviceGroup in devicesByTypeAndAdapter)
        {
            DeviceType devType = deviceTypes.FirstOrDefault(x => x.Id == deviceGroup.Key.devTypeId);
            ProtocolAdapter protocol = ProtocolAdaptersService.GetProtocolAdapterById(deviceGroup.Key.adapterId);

            string devicesString;

            // The cutoff is 10 or more devices, counted per adapter and type group.
            if (deviceGroup.Value.Count >= 10)
            {
                string deviceTypeName = DeviceTypesInMemoryService.FindById(deviceGroup.Key.devTypeId)?.Name;
                devicesString = $"{deviceTypeName} ({deviceGroup.Value.Count})";
            }
            else
            {
                devicesString = string.Join(',', deviceGroup.Value.Select(d => d.Name));
            }

            BrowserNotificationService.SendSimpleErrorNotificationToUser(BrowserNotificationType.SimpleAlertFromMS, userId, errorCode, errorMessage,
                devicesString,
                action?.Name ?? "Unavailable", null, devType?.Name, protocol?.Name);
        }
    }

    /// <summary>
    /// Collects the name of each file or file store input that has a value, taking the first value
    /// as JSON for a file store entry. Invalid JSON makes the deserializer throw. Null inputs give
    /// a null list and false.
    /// </summary>
    private bool IsActionIncludeFileStoreFile(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, out IList<string> fsFileNames)
    {
        fsFileNames = action.Inputs?.Values
            .Where(x =>
                (x.Type?.Type == PropertyType.@file ||
                 x.Type?.Type == PropertyType.filestore) &&
                x.Values?.Value != null && x.Values.Value.Count > 0)
            .Select(x =>
                x.Values?.Value.First()).Where(x => x != null)
            .Select(x => JsonSerializer.Deserialize<FileStoreType>(x, JsonSerializerUtilities.DefaultOptions)).Where(x => x != null)
            .Select(x => x.Name)
            .ToList();

        return fsFileNames?.Count > 0;
    }

    /// <summary>
    /// Returns when there is no callback or no tracker. Otherwise each unprocessed id gets a
    /// failure, with the exception message appended when one exists. The tracker is then emptied,
    /// so a later call with the same tracker delivers nothing.
    /// </summary>
    private async Task HandleNotProcessedDevicesAsync(ActionResultCallback callback, IDeviceIdTracker idTracker, string exceptionMessage)
    {
        if (callback == null || idTracker == null)
        {
            return;
        }

        string errorMsg = string.IsNullOrEmpty(exceptionMessage)
            ? "Action was not properly processed"
            : "Action was not properly processed: " + exceptionMessage;

        foreach (var deviceId in idTracker.NotProcessedIds)
        {
            // Each delivery has its own try, so one failing callback does not stop results for the
            // other devices.
            try
            {
                ActionResultContext context = new ActionResultContext(false, true, deviceId, errorMsg);
                await ActionResultTracker.TryDeliverActionResultAsync(callback, context);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to handle not processed device, id: {DeviceId}", deviceId);
            }
        }
        idTracker.ForgetAsProcessedAll();
    }

    /// <summary>
    /// With a null callback nothing is delivered and the tracker is left untouched, so the devices
    /// stay unprocessed.
    /// </summary>
    private async Task TryDeliverActionResultAsync(ActionResultCallback callback, IDeviceIdTracker idTracker,
        IEnumerable<IDevice> devices,
        bool success, string errorMsg)
    {
        if (callback != null)
        {
            foreach (var device in devices)
            {
                // Marks each device processed before delivering, so a later unprocessed-devices
                // pass skips it.
                idTracker?.ForgetAsProcessed(device.Id);
                var context = new ActionResultContext(success, true, device.Id, errorMsg);
                await ActionResultTracker.TryDeliverActionResultAsync(callback, context);
            }
        }
    }

    /// <summary>
    /// Fails when the action is missing from the profile or maps to the placeholder "none#none". It
    /// also fails when any fired input other than "Configuration" is missing from the profile
    /// action. Example: inputs {Configuration, x} pass only when the profile action has x.
    /// </summary>
    private bool VerifyActionAndInputs(Dictionary<string, Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action> allProfileActions,
        Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action actionToExecute, DeviceType deviceType, int? ruleId, out string message)
    {
        if (!allProfileActions.TryGetValue(actionToExecute.Id, out Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action profileAction)
            || profileAction.Id.Equals("none#none"))
        {
            message =
                $"Action: {actionToExecute.Id} does not exist for: {deviceType.InternalId} (Rule ID: {ruleId}). Please remove this action in the rule/configuration. Skipping execution of action for this device type.";
            return false;
        }

        foreach (string inputKey in actionToExecute.Inputs.Keys)
        {
            if (!inputKey.Equals("Configuration") && !profileAction.Inputs.ContainsKey(inputKey))
            {
                message =
                    $"Input: {inputKey} for Action: {actionToExecute.Id} does not exist for: {deviceType.InternalId} (Rule ID: {ruleId}). Please update this action in the rule/configuration. Skipping execution of action for this device type.";
                return false;
            }
        }

        message = null;
        return true;
    }

    /// <summary>
    /// Returns a callback only when a hub exists, an activity starts and there is at least one
    /// device. The callback tags the activity with the device count, does nothing with results and
    /// passes activity.Dispose to the callback.
    /// </summary>
    private ActionResultCallback StartUserActivityTracingIfRequired(IEnumerable<IDevice> devices)
    {
        if (teleHub != null)
        {
            ITracingActivity activity = teleHub.StartUserActivity();
            if (activity != null)
            {
                if (devices.Any())
                {
                    activity.AddTag("Devices", devices.Count());
                    return ActionResultCallback.Create(
                        devices.Select(x => x.Id),
                        async (_, _) =>
                        {
                        },
                        null,
                        activity.Dispose);
                }
            }
        }

        return null;
    }
}
