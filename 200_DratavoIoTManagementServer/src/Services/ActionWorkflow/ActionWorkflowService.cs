/*
 * Turns a rule evaluation result into per-device action sequences and runs them, recording
 * progress through rule activity tracking. EnqueueFromRuleEval works in two phases. First, while
 * holding lockedRuleDevicesLock, it expands the rule's actions, registers tracking entries and
 * claims a (rule, device) pair in lockedRuleDevices for each device it will run, so a second run
 * of the same rule on a busy device is rejected. Then, outside the lock, it reports the devices it
 * skipped and runs each claimed device's workflow concurrently. RunDeviceWorkflowAsync steps
 * through the device's actions with retries, on-fail reactions, go-to jumps and a time limit, and
 * it always releases the device's claim when it ends.
 */
using Microsoft.Extensions.Options;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Services.ActivityTracking;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders;
using Dratavo.IoT.ManagementServer.Services.Configuration;
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;
using Dratavo.IoT.ManagementServer.Services.Profiles;
using Dratavo.IoT.ManagementServer.Services.Sequential;
using Dratavo.IoT.ManagementServer.Services.Sequential.DataTabulation;
using Dratavo.IoT.ManagementServer.Rules.Engine2;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions;
using Dratavo.IoT.TransactionEngine.Communication;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    public class ActionWorkflowService : IActionWorkflowService, IDisposable
    {
        /// <summary>
        /// Flow used when a result action carries none; its Interrupt reaction makes a failed
        /// action stop that device's sequence, as ProcessOnFailFlowAsync shows.
        /// </summary>
        private readonly ActionFlow defaultActionFlow = new ActionFlow(ActionFlowReactionInterrupt.Instance);
        /// <summary>
        /// Holds one entry for each (rule, device) run that is planned or still running. Every Add
        /// and Remove fills the first element with the rule id. Read and changed only while
        /// lockedRuleDevicesLock is held.
        /// </summary>
        private readonly HashSet<(int chainId, int deviceId)> lockedRuleDevices = new HashSet<(int chainId, int deviceId)>();
        /// <summary>
        /// A one-slot semaphore used as an async mutex around lockedRuleDevices, so waiting callers
        /// are awaited rather than blocking a thread.
        /// </summary>
        private readonly SemaphoreSlim lockedRuleDevicesLock = new SemaphoreSlim(1, 1);
        private static readonly ILogWrapper Log = CommonLogWrapper.FromClassOf<ActionWorkflowService>();
        /// <summary>
        /// Supplies MaxWorkflowTimeInMinutes, FailGoToLimit and the retry delay list parsed in the
        /// constructor.
        /// </summary>
        private readonly WorkflowSettings workflowSettings;
        private readonly IActionFiringService actionFiringService;
        private readonly IActionCreationService actionCreationService;
        private readonly IProfileAndStateParserService profileAndStateParserService;
        private readonly IDeviceTypesInMemoryService deviceTypesInMemoryService;
        private readonly ICacheManager cacheManager;
        private readonly IMsDbContextFactory dbContextFactory;
        private readonly IActionConfigurationService actionConfigurationService;
        private readonly IDeviceActivityRepeatsService deviceActivityRepeatsService;
        private readonly RuleActivityTrackingHelper ruleActivityTracker;
        /// <summary>
        /// Seconds to wait before each retry, indexed by retry number in RetryDelayAsync; an empty
        /// list means retries start at once.
        /// </summary>
        private readonly IReadOnlyList<int> incrementalDelaySec;

        public ActionWorkflowService(
            IOptions<WorkflowSettings> workflowSettingsSection,
            IActionFiringService actionFiringService,
            IActionCreationService actionCreationService,
            IProfileAndStateParserService profileAndStateParserService,
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            ICacheManager cacheManager,
            IMsDbContextFactory dbContextFactory,
            IActionConfigurationService actionConfigurationService,
            IActivityTrackingService activityTrackingService,
            IDeviceActivityRepeatsService deviceActivityRepeatsService
        )
        {
            workflowSettings = workflowSettingsSection.Value;
            this.actionFiringService = actionFiringService;
            this.actionCreationService = actionCreationService;
            this.profileAndStateParserService = profileAndStateParserService;
            this.deviceTypesInMemoryService = deviceTypesInMemoryService;
            this.cacheManager = cacheManager;
            this.dbContextFactory = dbContextFactory;
            this.actionConfigurationService = actionConfigurationService;
            this.deviceActivityRepeatsService = deviceActivityRepeatsService;

            // Parses a ';'-separated list and drops entries that are not integers or are negative,
            // so "5;10;x;-1;30" gives [5, 10, 30]. A null or blank setting gives an empty list.
            incrementalDelaySec = string.IsNullOrWhiteSpace(workflowSettings.IncrementalDelayBetweenRetriesSec)
                ? Array.Empty<int>()
                : workflowSettings.IncrementalDelayBetweenRetriesSec
                    .Split(';')
                    .Select(x => int.TryParse(x, out var d) && d >= 0 ? d : (int?)null)
                    .Where(x => x.HasValue)
                    .Select(x => x.Value)
                    .ToList();

            // The tracker is initialised here and disposed in Dispose; every tracking call in this
            // class goes through it.
            ruleActivityTracker = new RuleActivityTrackingHelper("Action workflow service", ActivityInitiatorTypes.Rule, activityTrackingService);
            ruleActivityTracker.Init();
        }

        public void Dispose() => ruleActivityTracker.Dispose();

        /// <summary>
        /// Plans and runs one rule evaluation. It returns RuleRunResult(0, 0) when no device ended
        /// up with actions. If either phase throws, the claims this call made are removed, the
        /// activity is completed as failed and the exception is rethrown.
        /// </summary>
        public async ValueTask<RuleRunResult> EnqueueFromRuleEval(RuleRunInitiator initiator, RuleEvalResult ruleEval, CancellationToken cancellationToken)
        {
            // Device id to that device's ordered actions. Its keys are exactly the (rule, device)
            // pairs this call has claimed, which the release code relies on.
            var payload = new Dictionary<int, List<WorkflowAction>>();
            // These three maps hold device id to tracking device id for devices that get no
            // actions. They are reported only after the lock is released.
            var bannedDeviceIdsToTrackingIds = new Dictionary<int, int>();
            var unknownDeviceIdsToTrackingIds = new Dictionary<int, int>();
            var devicesAtRepeatLimitIdsToTrackingIds = new Dictionary<int, int>();
            // One database context for the whole call, used when expanding configuration actions
            // and disposed in the outer finally.
            var dbContext = dbContextFactory.CreateNewApplicationDbContext();
            try
            {
                // Held for the whole planning phase so the claim check and the claim itself are
                // atomic with respect to other calls and to the releases in
                // RunDeviceWorkflowAsync.
                await lockedRuleDevicesLock.WaitAsync();

                IActivityContext? activityContext = null;
                try
                {
                    var ruleRegistrationResult = ruleActivityTracker.RegisterRule(ruleEval.ruleId, ruleEval.ruleName, ruleEval.ruleType);
                    activityContext = ruleRegistrationResult.ActivityContext;

                    // Starts at -1 so the first result action gets primary index 0. All actions
                    // expanded from one result action share its primary index.
                    long actionSortOrder = -1;
                    // Runs across every action in this call, expanded ones included, and then into
                    // the trigger entry. This keeps activity keys unique: the first key is the
                    // bare name, later ones are "name:1", "name:2" and so on.
                    int actionKeyIndex = 0;
                    // Each device is added to activity tracking once per call, however many
                    // actions it appears in.
                    var activityTrackingTargetRegistry = new Dictionary<int, IActivityTarget>();
                    // Filled from the devices of the first Global_ApplyConfiguration action and
                    // reused for any later ones in this call.
                    List<int>? dataCollectionDeviceTypeIds = null;
                    var cacheManagerDevice = cacheManager.GetCacheManagerDevice();

                    // Check the device activity repeated currently in progress in the db and skip any new rule runs for the devices
                    devicesAtRepeatLimitIdsToTrackingIds = deviceActivityRepeatsService
                        .AnalyzeRuleGetDevicesAtRepeatLimit(ref initiator, ruleEval)
                        .ToDictionary(x => x, _ => 0);

                    // Devices returned by the repeat-limit check above start with a placeholder
                    // tracking id of 0, which is replaced once the device is met in an action.
                    foreach (var resultAction in ruleEval.actions)
                    {
                        actionSortOrder++;
                        var actions = new List<(Action action, int? dataCollectionDeviceId)>();
                        // Builds the action from the result action's name and inputs, keeping only
                        // the first value of each input.
                        var mainAction = ValidateAndCreateAction(resultAction);

                        // Only the data-collection flag is taken here; the marker is stripped from
                        // the action id later, in ExecuteAndWaitForDeviceActionAsync.
                        ActionNameHelper.ExtractActonId(resultAction.actionName, out bool isDataCollection);
                        mainAction.IsDataCollection = isDataCollection;

                        // A configuration action is replaced by the actions configured for the
                        // device types involved. Any other action runs as it is.
                        if (mainAction.Id == "Global_ApplyConfiguration")
                        {
                            if (dataCollectionDeviceTypeIds == null)
                            {
                                var deviceTypeIds = new HashSet<int>();

                                foreach (var deviceId in resultAction.actualDeviceIds)
                                {
                                    // A device missing from the cache contributes device type -1.
                                    deviceTypeIds.Add(cacheManagerDevice.GetDeviceById(deviceId)?.DeviceTypeId ?? -1);
                                }

                                dataCollectionDeviceTypeIds = deviceTypeIds.ToList();
                            }

                            var dcActions = actionConfigurationService.GetActionsFromConfigurationWithValidation(dbContext, dataCollectionDeviceTypeIds, mainAction);
                            var dcActionDeviceIndex = 0;

                            // Each expanded action gets its position as the secondary index. For
                            // example, three configured actions under primary index 2 become 2/0,
                            // 2/1 and 2/2.
                            foreach (var dcAction in dcActions)
                            {
                                actions.Add((dcAction, dcActionDeviceIndex++));
                            }
                        }
                        else
                        {
                            // A plain action has no secondary index.
                            actions.Add((mainAction, null));
                        }

                        foreach (var (action, dataCollectionDeviceId) in actions)
                        {
                            // The name shown in tracking is resolved against the first listed
                            // device. If that lookup finds no device, GetDeviceActionName falls
                            // back to the bare action id.
                            var ownerDevice = cacheManagerDevice.GetDeviceById(resultAction.actualDeviceIds.FirstOrDefault());
                            var actionName = GetDeviceActionName(ownerDevice, action);
                            var actionKey = BuildActionKey(actionName, actionKeyIndex++);

                            // One tracking action per expanded action, shared by all of its
                            // devices.
                            var activityTrackingAction = ruleActivityTracker.AddAction(activityContext, actionName, actionKey);

                            foreach (var deviceId in resultAction.actualDeviceIds)
                            {
                                // Add the device activity tracking
                                string? deviceName = null;
                                // This runs only the first time a device appears in this call;
                                // later actions reuse the registry entry.
                                if (!activityTrackingTargetRegistry.TryGetValue(deviceId, out var activityTrackingDevice))
                                {
                                    var hasDeviceName = GetDeviceName(deviceId, out deviceName, out var ownerDeviceVerify);
                                    if (!hasDeviceName)
                                    {
                                        Log.Error($"Sequential Rule:{ruleEval.ruleId}. Could not find Device:{deviceId}");
                                    }

                                    activityTrackingDevice = ruleActivityTracker.AddDevice(activityContext, deviceId, deviceName);
                                    activityTrackingTargetRegistry[deviceId] = activityTrackingDevice;

                                    // Unknown devices still get a tracking entry so they can be
                                    // reported as failed after the lock is released.
                                    if (!hasDeviceName)
                                    {
                                        unknownDeviceIdsToTrackingIds[deviceId] = activityTrackingDevice.Id;
                                    }
                                }

                                // An unknown device is skipped for every action, not just the
                                // first.
                                if (unknownDeviceIdsToTrackingIds.ContainsKey(deviceId))
                                {
                                    continue;
                                }

                                // A device at its repeat limit gets no actions; its tracking id is
                                // recorded for the failure report.
                                if (devicesAtRepeatLimitIdsToTrackingIds.ContainsKey(deviceId))
                                {
                                    devicesAtRepeatLimitIdsToTrackingIds[deviceId] = activityTrackingDevice.Id;
                                    continue;
                                }

                                List<WorkflowAction>? deviceActions = null;

                                // Add succeeds only when no run holds the pair, and this call then
                                // owns it. If Add fails, TryGetValue succeeds only when this call
                                // claimed the device for an earlier action, so later actions keep
                                // appending. Example: rule 7 has actions A and B for device 5. For
                                // A, Add succeeds and a new list [A] is created. For B, Add fails
                                // but payload has device 5, giving [A, B]. A concurrent call finds
                                // the pair taken and nothing in its own payload, so the device is
                                // banned.
                                if (lockedRuleDevices.Add((ruleEval.ruleId, deviceId)) ||
                                    payload.TryGetValue(deviceId, out deviceActions))
                                {
                                    // Reached with a null list only when Add succeeded, because
                                    // the short-circuit skipped TryGetValue.
                                    if (deviceActions == null)
                                    {
                                        deviceActions = new List<WorkflowAction>();
                                        payload.Add(deviceId, deviceActions);
                                    }

                                    ruleActivityTracker.LinkDeviceToActionIfRequired(activityContext, activityTrackingAction.Id, deviceId);

                                    // Without a flow of its own, the action falls back to the
                                    // default interrupt flow.
                                    deviceActions.Add(new WorkflowAction(action, resultAction.flow ?? defaultActionFlow,
                                        new WorkflowActionSequentialIndex(actionSortOrder, dataCollectionDeviceId), activityTrackingAction.Id));
                                }
                                else
                                {
                                    // Another run of this rule already holds the device.
                                    bannedDeviceIdsToTrackingIds[deviceId] = activityTrackingDevice.Id;
                                }
                            }
                        }
                    }
                    
                    // Runs after all actions so the trigger entry's key continues the same index
                    // sequence.
                    ProcessRuleEvalTrigger(ruleEval, activityContext, actionKeyIndex);

                    ruleActivityTracker.SetRuleInitialized(activityContext);
                }
                catch (Exception ex)
                {
                    // The semaphore is still held here, because the finally below runs after this
                    // block. That makes removing this call's claims atomic.
                    foreach (var deviceId in payload.Keys)
                    {
                        lockedRuleDevices.Remove((ruleEval.ruleId, deviceId));
                    }

                    if (activityContext != null)
                    {
                        CompleteActivityAsFailed(activityContext, ex);
                    }

                    // The banned, unknown and repeat-limit maps are not reported on this path.
                    throw;
                }
                finally
                {
                    lockedRuleDevicesLock.Release();
                }

                // The run phase is outside the lock. Workflows can take minutes, and each one
                // needs the lock to release its own claim.
                try
                {
                    if (bannedDeviceIdsToTrackingIds.Count > 0)
                    {
                        Log.Debug($"Rule:{ruleEval.ruleId} was not started for {bannedDeviceIdsToTrackingIds.Count} devices as the previous run is still ongoing.");
                        // Each skipped device is marked as failed in tracking, with the reason
                        // text shown.
                        ruleActivityTracker.ProcessFailedDevices(activityContext!, bannedDeviceIdsToTrackingIds.Values,
                            "Not started as the previous rule run is still ongoing for the device");
                    }

                    if (unknownDeviceIdsToTrackingIds.Count > 0)
                    {
                        Log.Debug($"Rule:{ruleEval.ruleId} was not started for {unknownDeviceIdsToTrackingIds.Count} devices as their ids are unknown");
                        ruleActivityTracker.ProcessFailedDevices(activityContext!, unknownDeviceIdsToTrackingIds.Values,
                            "Not started as the id of the device is unknown");
                    }
                    
                    // Called even when the map is empty. A device at its limit that never appeared
                    // in an action still carries tracking id 0.
                    deviceActivityRepeatsService.TrackActivityFailedForDevices(
                        ruleActivityTracker, activityContext!, ruleEval.ruleId, devicesAtRepeatLimitIdsToTrackingIds.Values, initiator);

                    // With nothing to run, no claims are held; the activity completes as not
                    // failed.
                    if (payload.Count < 1)
                    {
                        CompleteActivityAsEmpty(activityContext!);
                        return new RuleRunResult(0, 0);
                    }

                    var ruleRunCtx = new RuleRunCtx(ruleEval.ruleId, initiator.ChainId, null, activityContext!);
                    // Each device's claim is released inside RunDeviceWorkflowAsync as its
                    // workflow ends.
                    var ret = await RunActionsForDevicesAsync(ruleRunCtx, payload, cancellationToken);

                    ruleActivityTracker.CompleteActivity(activityContext!, false);
                    return ret;
                }
                catch (Exception ex)
                {
                    // The lock is re-acquired to drop this call's claims. Pairs already released
                    // by finished device workflows make Remove return false, which is ignored.
                    await lockedRuleDevicesLock.WaitAsync();
                    try
                    {
                        foreach (var deviceId in payload.Keys)
                        {
                            lockedRuleDevices.Remove((ruleEval.ruleId, deviceId));
                        }
                    }
                    finally
                    {
                        lockedRuleDevicesLock.Release();
                    }

                    if (activityContext != null)
                    {
                        CompleteActivityAsFailed(activityContext, ex);
                    }

                    throw;
                }
            }
            finally
            {
                if (dbContext is not null)
                {
                    await dbContext.DisposeAsync();
                }
            }
        }

        private void CompleteActivityAsFailed(IActivityContext activityContext, Exception ex)
        {
            ruleActivityTracker.CompleteActivity(activityContext, true, ex.Message);
        }

        private void CompleteActivityAsEmpty(IActivityContext activityContext)
        {
            ruleActivityTracker.CompleteActivity(activityContext, false);
        }

        /// <summary>
        /// Starts every device workflow at once and waits for all of them, then merges their
        /// results. Devices no longer found in the cache are logged and left out.
        /// </summary>
        private async ValueTask<RuleRunResult> RunActionsForDevicesAsync(RuleRunCtx ruleRunCtx,
            IReadOnlyDictionary<int, List<WorkflowAction>> payload,
            CancellationToken cancellationToken)
        {
            // Counts payload devices, including any later left out by the cache check.
            var deviceCount = payload.Count;
            Log.Info($"The action sequence for the Rule:{ruleRunCtx.RuleId} is going to be executed for {deviceCount} devices");

            var ret = RuleRunResult.Aggregate(await Task.WhenAll(payload.Select(kv => (device: GetDeviceFromCache(ruleRunCtx, kv.Key), kv.Value))
                .Where(kv => kv.device != null!)
                .Select(kv =>
                {
                    var (device, actions) = kv;
                    var workflowCtx = new DeviceWorkflowContext(ruleRunCtx, device, actions);
                    return RunDeviceWorkflowAsync(workflowCtx, cancellationToken);
                })));

            Log.Info($"The action sequence for the Rule:{ruleRunCtx.RuleId} has completed for {deviceCount} devices");

            return ret;
        }

        /// <summary>
        /// Runs one device's action sequence. DeviceWorkflowState yields the actions in order and
        /// applies any scheduled go-to. The token cancels on either external cancellation or the
        /// workflow time limit. The claim on (rule, device) is released in the finally block on
        /// every exit.
        /// </summary>
        private async Task<DeviceWorkflowResult> RunDeviceWorkflowAsync(
            DeviceWorkflowContext workflowCtx,
            CancellationToken externalCancellationToken)
        {
            // Local start time, used only in the timeout log line.
            var startTime = DateTime.Now;
            string? lastProcessedActionId = null;
            // IsTimeoutRequested on this wrapper later tells a timeout apart from external
            // cancellation.
            using var cancellationWrapper = new CancellationTokenTimeoutWrapper(externalCancellationToken,
                TimeSpan.FromMinutes(workflowSettings.MaxWorkflowTimeInMinutes));
            try
            {
                // FailGoToLimit caps how many on-fail go-to jumps the state allows before
                // IncreaseFailGoToCounter refuses.
                var workflowState = new DeviceWorkflowState(workflowCtx, workflowSettings.FailGoToLimit);
                foreach (var action in workflowState)
                {
                    var workflowAction = action.Action;
                    var act = workflowAction.Action;
                    lastProcessedActionId = act.Id;
                    Log.Debug($"Sequential Rule:{workflowCtx.RuleId} is going to start Action:{act.Id} (#{workflowAction.SequentialIndex.ToDisplayString()}) for Device:{workflowCtx.Device.Id}");

                    WorkflowActionResponse workflowActionResponse;
                    try
                    {
                        workflowActionResponse = await ExecuteWorkflowActionAsync(workflowCtx, action, cancellationWrapper.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation, including timeouts and a cancelled delay action, becomes a
                        // Cancel reaction, so the loop below breaks and marks the action Canceled.
                        workflowActionResponse = new WorkflowActionResponse(WorkflowActionReaction.Cancel);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"The Action:{act.Id} (#{workflowAction.SequentialIndex.ToDisplayString()}) for the Device:{workflowCtx.Device.Id} has thrown the exception", ex);
                        // Any other exception ends this device's workflow at once with the result
                        // gathered so far.
                        return workflowState.GetCurrentWorkflowResult();
                    }

                    Log.Debug($"Sequential Rule:{workflowCtx.RuleId} has completed Action:{act.Id} (#{workflowAction.SequentialIndex.ToDisplayString()}) for Device:{workflowCtx.Device.Id} with Status:{workflowActionResponse}{(workflowActionResponse.GoTo.HasValue ? $"({workflowActionResponse.GoTo})" : null)}");

                    if (workflowActionResponse.WorkflowActionReaction == WorkflowActionReaction.GoTo)
                    {
                        if (!workflowActionResponse.GoTo.HasValue)
                        {
                            throw new Exception("Go To index is expected here");
                        }

                        var goTo = workflowActionResponse.GoTo.Value;
                        // ScheduleGoToTransition returns false for an index it cannot jump to, and
                        // the workflow ends there.
                        if (!workflowState.ScheduleGoToTransition(goTo))
                        {
                            Log.Error($"GoTo instruction points to an incorrect index: {goTo} from {workflowAction.SequentialIndex.PrimaryIndex}");
                            return workflowState.GetCurrentWorkflowResult();
                        }

                        Log.Debug($"Action#{workflowAction.SequentialIndex.ToDisplayString()} for Device:{workflowCtx.Device.Id} in Rule:{workflowCtx.RuleId} resulted in a go to operation to action #{goTo}");
                    }
                    else if (workflowActionResponse.WorkflowActionReaction != WorkflowActionReaction.Continue)
                    {
                        Log.Info($"Sequential Rule:{workflowCtx.RuleId} for Device:{workflowCtx.Device.Id} was Interrupted on action#{workflowAction.SequentialIndex.ToDisplayString()} with status: {workflowActionResponse.WorkflowActionReaction}");

                        if (workflowActionResponse.WorkflowActionReaction == WorkflowActionReaction.Cancel)
                        {
                            action.SetStatus(WorkflowActionStatus.Canceled);
                        }

                        break;
                    }
                }

                // Reports every action left Pending, Skipped or Canceled, so each planned action
                // has a tracking outcome.
                DetectCancelledOrNeverStartedActions(workflowState);

                return workflowState.GetCurrentWorkflowResult();
            }
            finally
            {
                // Runs on every exit, exceptions and timeouts included, so the next run of this
                // rule for this device is not refused.
                await lockedRuleDevicesLock.WaitAsync();
                try
                {
                    var removed = lockedRuleDevices.Remove((workflowCtx.RuleId, workflowCtx.Device.Id));
                    Log.Debug($"[LRD] Rule {workflowCtx.RuleId} device {workflowCtx.Device.Id} removed (normal/timeout): {removed}");
                }
                finally
                {
                    lockedRuleDevicesLock.Release();
                }

                if (cancellationWrapper.IsTimeoutRequested)
                {
                    Log.Error($"Rule:{workflowCtx.RuleId} for Device:{workflowCtx.Device.Id} started at {startTime:O} has been interrupted on Action:{lastProcessedActionId} due to timeout {workflowSettings.MaxWorkflowTimeInMinutes} minutes");
                }
            }
        }

        /// <summary>
        /// Runs one action with retries. remainingAttempts starts at RetryAttemptLimit for a Retry
        /// on-fail flow with a positive limit, and at 0 otherwise. With limit 2, attempts run with
        /// remaining 2, 1 and 0. Failures at 2 and 1 return a null response and retry; at 0 the
        /// retry's own on-fail reaction decides. Each attempt is a separate tracked execution.
        /// </summary>
        private async ValueTask<WorkflowActionResponse> ExecuteWorkflowActionAsync(
            DeviceWorkflowContext runCtx,
            IWorkflowActionState workflowActionState,
            CancellationToken cancellationToken)
        {
            var workflowAction = workflowActionState.Action;
            var onFailFlow = workflowAction.Flow?.OnFail as ActionFlowReactionRetry;
            var remainingAttempts = onFailFlow is not null && onFailFlow.RetryAttemptLimit > 0 ? onFailFlow.RetryAttemptLimit : 0;

            while (remainingAttempts >= 0)
            {
                // Checked before each attempt so no new attempt starts after cancellation or
                // timeout.
                if (cancellationToken.IsCancellationRequested)
                {
                    return new WorkflowActionResponse(WorkflowActionReaction.Cancel);
                }

                var actionName = GetDeviceActionName(runCtx.Device, workflowAction.Action);
                var executionTracker = ruleActivityTracker.StartExecution(runCtx.ActivityContext, workflowActionState.Action.ActionTrackingId, runCtx.Device.Id, actionName);
                RuleResultMessageBuilder? infoMessage = null;

                // Both states start Faulted, so a cancelled attempt or a thrown exception is
                // recorded as faulted.
                ActivityTrackingResultState actionPerDeviceResultState = ActivityTrackingResultState.Faulted;
                ActivityTrackingResultState executionResultState = ActivityTrackingResultState.Faulted;

                try
                {
                    var (executionResult, resultMessage) = await ExecuteAndWaitForDeviceActionAsync(runCtx, workflowActionState, cancellationToken);
                    infoMessage = resultMessage;

                    switch (executionResult)
                    {
                        case DeviceActionResponse.Success:
                            actionPerDeviceResultState = ActivityTrackingResultState.Completed;
                            executionResultState = ActivityTrackingResultState.Completed;
                            workflowActionState.SetStatus(WorkflowActionStatus.Completed);
                            // The finally block still records the execution before this value is
                            // returned.
                            return new WorkflowActionResponse(WorkflowActionReaction.Continue);

                        // The tracking states stay Faulted for a cancelled attempt.
                        case DeviceActionResponse.Cancelled:
                            infoMessage.AddAdditionalInfoMessage("Cancelled");
                            return new WorkflowActionResponse(WorkflowActionReaction.Cancel);

                        case DeviceActionResponse.Failure:
                        default:
                            // Any result other than the three known ones is logged and treated as
                            // Failure.
                            if (executionResult != DeviceActionResponse.Failure)
                            {
                                var unknownMessage = $"Unknown device action result: {executionResult}, will be handled as 'Failure'";
                                Log.Error(unknownMessage);
                                infoMessage.AddAdditionalInfoMessage(unknownMessage);
                                executionResult = DeviceActionResponse.Failure;
                            }

                            // Set before the on-fail decision; a later successful retry overwrites
                            // it with Completed.
                            workflowActionState.SetStatus(WorkflowActionStatus.Failed);
                            var (response, comment) = await ProcessOnFailFlowAsync(runCtx, workflowActionState, remainingAttempts);

                            // A non-null response ends the attempts. Continue and GoTo record the
                            // action as Completed for the device; any other reaction records it as
                            // Faulted.
                            if (response is not null)
                            {
                                actionPerDeviceResultState = WorkflowReactionToTrackingResultState(response?.WorkflowActionReaction);
                                infoMessage.AddAdditionalInfoMessage(comment);
                                return response.Value;
                            }

                            // A null response means another attempt follows. This attempt's
                            // execution stays Faulted while the per-device state is Completed.
                            actionPerDeviceResultState = ActivityTrackingResultState.Completed;
                            infoMessage.AddAdditionalInfoMessage(comment);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    actionPerDeviceResultState = ActivityTrackingResultState.Faulted;
                    executionResultState = ActivityTrackingResultState.Faulted;

                    (infoMessage ??= new RuleResultMessageBuilder()).AddAdditionalInfoMessage($"Failed to execute and wait {actionName}: {ex.Message}");

                    // The finally block records this attempt as faulted; the caller turns the
                    // exception into a cancel or an early end.
                    throw;
                }
                finally
                {
                    ruleActivityTracker.CompleteExecution(runCtx.ActivityContext, executionTracker.Id, workflowActionState.Action.ActionTrackingId, runCtx.Device.Id,
                        actionPerDeviceResultState, executionResultState, infoMessage?.ToString());
                }

                infoMessage = null;
                // Each loop pass is one attempt; the counter drops after a failed attempt that
                // will be retried.
                --remainingAttempts;
            }

            // Not reached in normal flow. At 0 remaining, ProcessOnFailFlowAsync either returns a
            // response or throws, so the loop leaves only by return or exception.
            throw new Exception("Inconsistent state. Workflow action result should have been evaluated earlier.");
        }

        /// <summary>
        /// Turns the action's on-fail reaction into the next step. It returns a null response when
        /// the action should be retried, after waiting the retry delay, and a tracking message in
        /// every case.
        /// </summary>
        private async ValueTask<(WorkflowActionResponse? workflowActionResponse, string infoMessage)> ProcessOnFailFlowAsync(
            DeviceWorkflowContext runCtx, IWorkflowActionState workflowActionState, int remainingAttempts)
        {
            var workflowAction = workflowActionState.Action;
            var actionName = GetDeviceActionName(runCtx.Device, workflowAction.Action);
            WorkflowActionResponse? workflowActionResponse = null;
            string infoMessage;

            switch (workflowAction.Flow?.OnFail)
            {
                // A missing on-fail reaction behaves like Interrupt.
                case null or ActionFlowReactionInterrupt:
                {
                    workflowActionResponse = new WorkflowActionResponse(WorkflowActionReaction.Interrupt);
                    infoMessage = $"Action: '{actionName}' failed on device '{runCtx.Device.Name}'. The sequence will be interrupted.";
                    break;
                }
                case ActionFlowReactionContinue:
                {
                    workflowActionResponse = new WorkflowActionResponse(WorkflowActionReaction.Continue);
                    infoMessage = $"Action: '{actionName}' failed on device '{runCtx.Device.Name}'. The sequence will continue from the next action.";
                    break;
                }
                case ActionFlowReactionGoTo goTo:
                {
                    // The go-to counter lives on the action state. Once FailGoToLimit is reached,
                    // GoToOverLimit stops the sequence instead of jumping. The message shows the
                    // target as a 1-based number.
                    if (workflowActionState.IncreaseFailGoToCounter())
                    {
                        workflowActionResponse = new WorkflowActionResponse(WorkflowActionReaction.GoTo, goTo.GoToIndex);
                        infoMessage = $"Action: '{actionName}' failed on device '{runCtx.Device.Name}'. The sequence will continue from action #{goTo.GoToIndex + 1}.";
                    }
                    else
                    {
                        workflowActionResponse = new WorkflowActionResponse(WorkflowActionReaction.GoToOverLimit);
                        infoMessage = $"Action: '{actionName}' failed  on device '{runCtx.Device.Name}'. The sequence will be interrupted since the transition counter has reached its limit ({workflowSettings.FailGoToLimit}).";
                    }

                    break;
                }
                case ActionFlowReactionRetry retry:
                {
                    // Retries are used up. The retry's own on-fail reaction is then resolved like
                    // a top-level one, and the attempt count in the messages includes the first
                    // try.
                    if (remainingAttempts == 0)
                    {
                        switch (retry.OnFail)
                        {
                            case null or ActionFlowReactionInterrupt:
                            {
                                workflowActionResponse = new WorkflowActionResponse(WorkflowActionReaction.Interrupt);
                                infoMessage = $"Action: '{actionName}' failed on device '{runCtx.Device.Name}' after {retry.RetryAttemptLimit + 1} attempts. The sequence will be interrupted.";
                                break;
                            }
                            case ActionFlowReactionContinue:
                            {
                                workflowActionResponse = new WorkflowActionResponse(WorkflowActionReaction.Continue);
                                infoMessage =
                                    $"Action: '{actionName}' failed on device '{runCtx.Device.Name}' after {retry.RetryAttemptLimit + 1} attempts. The sequence will continue from the next action.";
                                break;
                            }
                            case ActionFlowReactionGoTo goTo:
                            {
                                if (workflowActionState.IncreaseFailGoToCounter())
                                {
                                    workflowActionResponse = new WorkflowActionResponse(WorkflowActionReaction.GoTo, goTo.GoToIndex);
                                    infoMessage =
                                        $"Action: '{actionName}' failed on device '{runCtx.Device.Name}' after {retry.RetryAttemptLimit + 1} attempts. The sequence will continue from action #{goTo.GoToIndex + 1}.";
                                }
                                else
                                {
                                    workflowActionResponse = new WorkflowActionResponse(WorkflowActionReaction.GoToOverLimit);
                                    infoMessage =
                                        $"Action: '{actionName}' failed on device '{runCtx.Device.Name}' after {retry.RetryAttemptLimit + 1} attempts. The sequence will be interrupted since the transition counter has reached its limit ({workflowSettings.FailGoToLimit}).";
                                }

                                break;
                            }
                            default:
                                // A Retry nested inside a Retry, or any other type, is not
                                // accepted here.
                                throw new ArgumentOutOfRangeException();
                        }

                        break;
                    }

                    Log.Info($"Retry of Action:{workflowAction.Action.Id} for Device:{runCtx.Device.Id} inside Rule:{runCtx.RuleId}. Remaining attempts:{remainingAttempts}");
                    workflowActionResponse = null;

                    infoMessage = $"Action: '{actionName}' failed on device '{runCtx.Device.Name}' and will be retried (remaining attempts {remainingAttempts}).";

                    // The delay runs inside the caller's try, so this attempt's tracked execution
                    // is completed only after the wait.
                    await RetryDelayAsync(retry.RetryAttemptLimit, remainingAttempts);

                    break;
                }
                default:
                    // The exception is rethrown by ExecuteWorkflowActionAsync and ends the
                    // device's workflow in RunDeviceWorkflowAsync.
                    throw new ArgumentOutOfRangeException("Unknown flow type: " + workflowAction.Flow.OnFail?.GetType().Name);
            }

            return (workflowActionResponse, infoMessage);
        }

        /// <summary>
        /// Picks the wait for the next retry from the configured list. It is called before the
        /// counter drops, so the first retry uses index 0. Example: limit 3 with delays [5, 10]
        /// gives remaining 3 → 5s, 2 → 10s and 1 → index 2 clamped to 1 → 10s.
        /// </summary>
        private async ValueTask RetryDelayAsync(int limit, int remaining)
        {
            // No wait when no retry follows or no delays are configured.
            if (remaining <= 0 || incrementalDelaySec.Count < 1)
            {
                return;
            }

            var idx = limit - remaining;
            if (idx < 0)
            {
                return;
            }

            if (idx >= incrementalDelaySec.Count)
            {
                idx = incrementalDelaySec.Count - 1;
            }

            await Task.Delay(TimeSpan.FromSeconds(incrementalDelaySec[idx]));
        }

        /// <summary>
        /// Runs one action against the device and waits for its final outcome. A delay action is
        /// handled locally. Any other action is converted for the device's type, fired, and
        /// completed by the result callback, by cancellation, or by the fire call faulting first.
        /// </summary>
        private async Task<(DeviceActionResponse, RuleResultMessageBuilder)> ExecuteAndWaitForDeviceActionAsync(DeviceWorkflowContext runCtx,
            IWorkflowActionState workflowActionState, CancellationToken cancellationToken)
        {
            var taskCompletionSource = new TaskCompletionSource<DeviceActionResponse>();
            var resultMessage = new RuleResultMessageBuilder();
            var action = workflowActionState.Action.Action;
            // Strips the id marker found earlier; the id is written back onto the action object
            // itself.
            action.Id = ExtractActonId(action.Id, out _);

            if (action.Id == "Global_Delay")
            {
                // A missing or non-positive duration counts as a failure. Cancelling the wait
                // throws OperationCanceledException, which the workflow loop turns into Cancel.
                if (DelayActionBuilder.RetrieveDurationFromAction(action.Inputs, out var delayInSeconds) && delayInSeconds > 0)
                {
                    await Task.Delay(TimeSpan.FromSeconds(delayInSeconds), cancellationToken);
                    return (DeviceActionResponse.Success, resultMessage);
                }

                return (DeviceActionResponse.Failure, resultMessage);
            }

            var deviceType = deviceTypesInMemoryService.FindById(runCtx.Device.DeviceTypeId);
            if (deviceType != null)
            {
                try
                {
                    // Converts the generic action for this device type. Because one device is
                    // passed, exactly one per-device entry is expected, and its key replaces the
                    // action to fire.
                    if (!actionFiringService.ConvertAction(action, deviceType, new[] { runCtx.Device }, out var convertedAction, out var comment))
                    {
                        var commentInfo = $"Skipping execution of action:{action.Id} for device type {deviceType.InternalId} inside Rule:{runCtx.RuleId}. Reason: {comment}";
                        Log.Info(commentInfo);
                        resultMessage.AddAdditionalInfoMessage(commentInfo);
                        return (DeviceActionResponse.Failure, resultMessage);
                    }

                    if (convertedAction.ActionsForDevices.Count != 1)
                    {
                        var commentInfo = $"Could not properly convert action Action:{action.Id} inside Rule:{runCtx.RuleId}";
                        Log.Error(commentInfo);
                        resultMessage.AddAdditionalInfoMessage(commentInfo);
                        return (DeviceActionResponse.Failure, resultMessage);
                    }

                    var convertedActionFirstItem = convertedAction.ActionsForDevices.First();
                    action = convertedActionFirstItem.Key;
                }
                catch (Exception ex)
                {
                    resultMessage.AddAdditionalInfoMessage(ex.Message);
                    return (DeviceActionResponse.Failure, resultMessage);
                }
            }
            else
            {
                var commentInfo = $"Could not find DeviceType:{runCtx.Device.DeviceTypeId} for Device:{runCtx.Device.Id} inside Rule:{runCtx.RuleId}";
                Log.Error(commentInfo);
                resultMessage.AddAdditionalInfoMessage(commentInfo);
                return (DeviceActionResponse.Failure, resultMessage);
            }

            // Cancellation completes the wait as Cancelled. TrySetResult lets whichever of
            // cancellation and callback comes first decide, and the registration is disposed when
            // the method returns.
            await using var cancellationTokenRegistration = cancellationToken.Register(() => taskCompletionSource.TrySetResult(DeviceActionResponse.Cancelled));

            // Ignores callbacks after cancellation and non-final updates. A final result sets
            // Success or Failure and copies its description and any action response into the
            // message.
            var delayCallback = ActionResultCallback.Create([runCtx.Device.Id],
                (_, result) =>
                {
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        if (result.Final)
                        {
                            resultMessage.SetActionResultCallbackInfo(result.Description);

                            if (result.Results.TryGet<ActionResponseResultItem>(out var responseItem))
                            {
                                if (responseItem?.ActionResponse != null)
                                {
                                    resultMessage.SetActionResponseInfo(responseItem.ActionResponse);
                                }
                            }

                            taskCompletionSource.TrySetResult(result.Success ? DeviceActionResponse.Success : DeviceActionResponse.Failure);
                        }
                    }

                    return Task.CompletedTask;
                }, null);

            var runContext = new RuleRunCtxOptional(runCtx.RuleId, runCtx.ChainId, runCtx.UserId);
            // WhenAny only waits for the fire call to return. The result itself comes from the
            // callback or from cancellation, so the await below can outlast the fire task. A fire
            // task that faults before any result is reported as a failure.
            var fireTask = actionFiringService.FireActionFromSequentialRuleAsync(runCtx.Device, action, runContext, action.IsDataCollection,
                delayCallback);
            await Task.WhenAny(fireTask, taskCompletionSource.Task);
            if (fireTask.IsFaulted && !taskCompletionSource.Task.IsCompleted)
            {
                resultMessage.AddAdditionalInfoMessage(fireTask.Exception!.GetBaseException().Message);
                return (DeviceActionResponse.Failure, resultMessage);
            }
            return (await taskCompletionSource.Task, resultMessage);
        }

        /// <summary>
        /// Gives a tracked outcome to actions that never finished. Skipped actions, bypassed by a
        /// go-to, are recorded as Completed for the device. Canceled and Pending actions are
        /// recorded as Faulted, and the execution itself is always recorded as Faulted.
        /// </summary>
        private void DetectCancelledOrNeverStartedActions(DeviceWorkflowState workflowState)
        {
            var runCtx = workflowState.WorkflowContext;

            foreach (var (workflowAction, workflowActionStatus) in workflowState.GetActionStatuses())
            {
                if (workflowActionStatus is WorkflowActionStatus.Pending or WorkflowActionStatus.Skipped or WorkflowActionStatus.Canceled)
                {
                    var activityContext = workflowState.WorkflowContext.ActivityContext;
                    var actionTrackingId = workflowAction.ActionTrackingId;
                    var actionName = GetDeviceActionName(runCtx.Device, workflowAction.Action);

                    var (message, state) = workflowActionStatus switch
                    {
                        WorkflowActionStatus.Skipped => (
                            $"Execution of the action #{workflowAction.SequentialIndex.ToDisplayString()} ('{actionName}') was skipped for the device '{runCtx.Device.Name}' because one of the related actions in the sequence failed, and 'goto' reaction was applied.",
                            ActivityTrackingResultState.Completed
                        ),
                        WorkflowActionStatus.Canceled => (
                            $"Execution of the action #{workflowAction.SequentialIndex.ToDisplayString()} ('{actionName}') was cancelled for the device '{runCtx.Device.Name}'",
                            ActivityTrackingResultState.Faulted
                        ),
                        _ => (
                            $"Execution of the action #{workflowAction.SequentialIndex.ToDisplayString()} ('{actionName}') was not triggered for the device '{runCtx.Device.Name}' because one of the related actions in the sequence failed.",
                            ActivityTrackingResultState.Faulted
                        )
                    };

                    ruleActivityTracker.EmulateExecution(activityContext, actionName, actionTrackingId, runCtx.Device.Id, state,
                        ActivityTrackingResultState.Faulted, message, true);
                }
            }
        }

        /// <summary>
        /// A device missing from the cache is logged and returned as null; the caller then filters
        /// it out.
        /// </summary>
        private IDevice? GetDeviceFromCache(RuleRunCtx ruleRunCtx, int deviceId)
        {
            var cacheManagerDevice = cacheManager.GetCacheManagerDevice();
            var device = cacheManagerDevice.GetDeviceById(deviceId);
            if (device == null)
            {
                Log.Error($"Sequential Rule:{ruleRunCtx.RuleId}. Could not find Device:{deviceId}");
            }

            return device;
        }

        /// <summary>
        /// Inputs with no values are dropped and only the first value of each is kept. A null
        /// inputs collection passes null, and duplicate input ids make ToDictionary throw. The
        /// action name serves as both the id and the name.
        /// </summary>
        private Action ValidateAndCreateAction(ResultAction resultAction)
        {
            var inputs = resultAction.inputs
                ?.Values
                .Where(c => c.Values != null && c.Values.Any())
                .ToDictionary(x => x.Id, x => x.Values[0]);

            var action = actionCreationService.CreateAction(resultAction.actionName, resultAction.actionName, inputs);
            action.Name = resultAction.actionName;

            return action;
        }

        private string GetDeviceActionName(IDevice? device, Action action)
        {
            return GetDeviceActionName(device, action.Id, action.Name);
        }

        /// <summary>
        /// Without a device the raw action id is the display name.
        /// </summary>
        private string GetDeviceActionName(IDevice? device, string actionId, string? actionName)
        {
            if (device is null)
            {
                return actionId;
            }

            return ActionNameHelper.GetDeviceActionName(deviceTypesInMemoryService, profileAndStateParserService, device, actionId, actionName);
        }

        private static string ExtractActonId(string actionId, out bool isDataCollection)
        {
            return ActionNameHelper.ExtractActonId(actionId, out isDataCollection);
        }

        /// <summary>
        /// Continue and GoTo count as Completed. Interrupt, Cancel, GoToOverLimit and a null
        /// reaction count as Faulted.
        /// </summary>
        private static ActivityTrackingResultState WorkflowReactionToTrackingResultState(WorkflowActionReaction? reactionId)
        {
            if (reactionId == null)
            {
                return ActivityTrackingResultState.Faulted;
            }

            switch (reactionId)
            {
                case WorkflowActionReaction.Continue:
                case WorkflowActionReaction.GoTo:
                    return ActivityTrackingResultState.Completed;
            }

            return ActivityTrackingResultState.Faulted;
        }

        /// <summary>
        /// Example: ("Reboot", 0) gives "Reboot" and ("Reboot", 2) gives "Reboot:2".
        /// </summary>
        private static string BuildActionKey(string actionId, int actionKeyIndex)
        {
            return actionKeyIndex > 0 ? $"{actionId}:{actionKeyIndex}" : actionId;
        }

        /// <summary>
        /// A device missing from the cache gets a placeholder name and a false result, so callers
        /// can still create tracking entries.
        /// </summary>
        private bool GetDeviceName(int deviceId, out string deviceName, out IDevice? device)
        {
            device = cacheManager.GetCacheManagerDevice().GetDeviceById(deviceId);
            if (device == null)
            {
                deviceName = $"Unknown device with id {deviceId}";
                return false;
            }

            deviceName = device.Name;
            return true;
        }

        /// <summary>
        /// Records the action response that triggered this evaluation, when there is one. Errors
        /// are logged and swallowed, so a tracking problem here does not stop the rule from
        /// running.
        /// </summary>
        private void ProcessRuleEvalTrigger(RuleEvalResult ruleEval, IActivityContext activityContext, int actionKeyIndex)
        {
            try
            {
                // Binds the trigger only when the whole chain is non-null; a missing trigger
                // device still produces an entry under its placeholder name.
                if (ruleEval?.ruleEvalTrigger?.actionResponseTrigger is var actionResponseTrigger and not null)
                {
                    var deviceIdTrigger = ruleEval.ruleEvalTrigger.deviceIdTrigger;

                    if (!GetDeviceName(deviceIdTrigger, out var deviceNameTrigger, out var deviceTrigger))
                    {
                        Log.Error($"Sequential Rule:{ruleEval.ruleId}. Could not find trigger Device:{deviceIdTrigger}");
                    }

                    var actionNameTrigger = GetDeviceActionName(deviceTrigger, actionResponseTrigger.ActionId, actionResponseTrigger.ActionName);
                    var actionKey = BuildActionKey(actionNameTrigger, actionKeyIndex++);
                    var ruleResultMessageBuilder = new RuleResultMessageBuilder();
                    ruleResultMessageBuilder.SetActionResponseInfo(actionResponseTrigger);

                    ruleActivityTracker.AddRuleEvaluationTriggerInfo(activityContext, deviceIdTrigger, deviceNameTrigger,
                        actionNameTrigger, actionKey, ruleResultMessageBuilder.ToString(), actionResponseTrigger.Success);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Sequential Rule:{ruleEval.ruleId} (aid:{activityContext.ActivityId}). Failed to add an inforamtion about the rule evaluation trigger" , e);
            }
        }
    }
}
