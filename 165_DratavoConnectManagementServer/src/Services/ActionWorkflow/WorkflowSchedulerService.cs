/*
 * Turns rule evaluation results and user-run configurations into per-device workflow runs and
 * schedules them through an action scheduler. UnwrapRuleActions builds a payload that maps each
 * target device to its ordered operations. EnqueueWorkflowAsync queues that payload, and the
 * handler registered in the constructor dequeues it and calls ProcessWorkflowAsync. For rule runs,
 * devices are first filtered and locked per (rule, device) pair in a shared set, and an activity
 * with its actions and devices is recorded in the rule activity tracker. The workflow service then
 * runs the operations, while a per-device finalizer, finally blocks and a watchdog deliver results
 * to the caller's callback and release the locks.
 */
using Serilog;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Outputs;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.ActivityTracking;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.TransactionEngine.Communication;

using System.Reflection;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public class WorkflowSchedulerService : IWorkflowSchedulerService, IDisposable
{
    /// <summary>
    /// Minutes the scheduler handler waits for the init callback before it gives up, cancels its
    /// wait and reports every device in the request as failed.
    /// </summary>
    private const double EvalProcessingInitWatchdogTimeoutMinutes = 10;
    
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly IMsDbContextFactory dbContextFactory;
    private readonly IActionResultTracker actionResultTracker;
    private readonly IActionCreationService actionCreationService;
    private readonly IActionConfigurationService actionConfigurationService;
    private readonly IDeviceTypesInMemoryService deviceTypesInMemoryService;
    private readonly IProfileAndStateParserService profileAndStateParserService;
    private readonly IDeviceActivityRepeatsService deviceActivityRepeatsService;
    private readonly IWorkflowService workflowService;
    private readonly IBrowserNotificationService browserNotificationService;
    private readonly IActionScheduler actionScheduler;
    private readonly ICacheManagerDevice cacheManagerDevice;
    private readonly RuleActivityTrackingHelper ruleActivityTracker;
    /// <summary>
    /// Pairs of (rule id, device id) that currently have a run in progress. A pair present here
    /// makes RegisterPayload report that device as banned for the same rule, so one rule never runs
    /// twice at once on one device. Every read and write happens under lock on this set.
    /// </summary>
    private readonly HashSet<(int? ruleId, int deviceId)> lockedRuleDevices = [];
    /// <summary>
    /// Flow used for a rule action whose own flow is null.
    /// </summary>
    private readonly ActionFlow defaultActionFlow = new(ActionFlowReactionInterrupt.Instance);
    private readonly IWorkflowTeleHub teleHub;

    /// <summary>
    /// Outcome of RegisterPayload: the registered subset of the payload, every distinct operation
    /// (including subroutine descendants) keyed once by sequential index, and the device ids that
    /// were skipped, grouped by reason.
    /// </summary>
    private record struct PayloadRegistrationResult(Payload Payload, IReadOnlyList<IWorkflowOperation> Operations, IReadOnlyList<int> BannedDeviceIds, IReadOnlyList<int> UnknownDeviceIds, IReadOnlyCollection<int> DevicesAtRepeatLimitIds);

    public WorkflowSchedulerService(
        IMsDbContextFactory dbContextFactory,
        IActionResultTracker actionResultTracker,
        IActionCreationService actionCreationService,
        IActionConfigurationService actionConfigurationService,
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        IProfileAndStateParserService profileAndStateParserService,
        IDeviceActivityRepeatsService deviceActivityRepeatsService,
        IWorkflowService workflowService,
        IBrowserNotificationService browserNotificationService,
        IActionScheduler actionScheduler,
        ICacheManager cacheManager,
        IActivityTrackingService activityTrackingService,
        ITelemetryService telemetryService)
    {
        this.dbContextFactory = dbContextFactory;
        this.actionResultTracker = actionResultTracker;
        this.actionCreationService = actionCreationService;
        this.actionConfigurationService = actionConfigurationService;
        this.deviceTypesInMemoryService = deviceTypesInMemoryService;
        this.profileAndStateParserService = profileAndStateParserService;
        this.deviceActivityRepeatsService = deviceActivityRepeatsService;
        this.workflowService = workflowService;
        this.browserNotificationService = browserNotificationService;
        this.actionScheduler = actionScheduler;
        cacheManagerDevice = cacheManager.GetCacheManagerDevice();
        
        ruleActivityTracker = new RuleActivityTrackingHelper("Action workflow service", ActivityInitiatorTypes.ActionWorkflowService, activityTrackingService);
        // The tracker is initialized here, before any request can reach the handler registered
        // below.
        ruleActivityTracker.Init();

        teleHub = telemetryService.GetTelemetryHub<IWorkflowTeleHub>("Workflow");

        // From here on, every WorkflowAction request queued on the scheduler, including those from
        // EnqueueWorkflowAsync, is routed to ActionSchedulerHandlerAsync.
        this.actionScheduler.RegisterHandler(ActionSchedulerHandlerAsync, RequestTypeIds.WorkflowAction);
    }

    public void Dispose()
    {
        ruleActivityTracker.Dispose();
        teleHub?.Dispose();
    }
    
    public async Task EnqueueWorkflowAsync(IWorkflowSchedulerData workflowSchedulerData, PayloadReadOnly payload, ActionResultCallback? deviceWorkflowCompletion, CancellationToken cancellationToken)
    {
        // A null or empty payload returns here without queueing, so the completion callback is
        // never invoked for it.
        if (payload?.Count is not > 0)
        {
            return;
        }
        WorkflowActionRequest workflowActionRequest = new WorkflowActionRequest(workflowSchedulerData, payload, deviceWorkflowCompletion);
        await actionScheduler.EnqueueAsync(workflowActionRequest);
    }

    private async Task ActionSchedulerHandlerAsync(IActionRequest container)
    {
        // The cast relies on the handler being registered only for RequestTypeIds.WorkflowAction,
        // whose requests are WorkflowActionRequest instances built in EnqueueWorkflowAsync.
        var workflowActionRequest = (WorkflowActionRequest)container;
        var workflowSchedulerData = workflowActionRequest.WorkflowSchedulerData;
        var payload = workflowActionRequest.Payload;
        var deviceWorkflowCompletion = workflowActionRequest.Callback;
        // A failure reason other than None is not acted on here; ProcessWorkflowAsync records it
        // on the rule activity and then fails the run.
        var failureReason = workflowActionRequest.FailureReason;
        var failureDescription = workflowActionRequest.FailureDescription;
        
        var cancellationToken = CancellationToken.None;
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // The handler waits on this source rather than on the whole workflow run. It completes
        // when ProcessWorkflowAsync invokes its init callback, so the scheduler is released once
        // the run has started rather than when every device has finished.
        var resultSource = new TaskCompletionSource();
        var cancellationTimeout = TimeSpan.FromMinutes(EvalProcessingInitWatchdogTimeoutMinutes);

        var wrapper = new CancellationTokenTimeoutWrapper(cancellationToken, cancellationTimeout);
        // When the watchdog fires first, the wait is canceled and a failure with a timeout message
        // is delivered for every device in the original payload. TrySetCanceled has no effect if
        // the init callback already completed the source.
        var cancellationTokenRegistration = wrapper.Token.Register(
            async () =>
            {
                resultSource.TrySetCanceled();
                
                Log.Error("Enqueue from rule evaluation timed out.");

                foreach (var deviceId in payload.Keys.Select(k => k.Id))
                {
                    await actionResultTracker.TryDeliverActionResultAsync(deviceWorkflowCompletion, new ActionResultContext(false, true, deviceId, "Enqueue from rule evaluation timed out"));
                }
            });
        
        var task = resultSource.Task;
        // Disposes the watchdog registration and wrapper once the wait ends, whether it ended by
        // completion, cancellation or exception.
        task.ContinueWith(_ =>
        {
            cancellationTokenRegistration.Dispose();
            wrapper.Dispose();
        });
        
        try
        {
            // The returned ValueTask is not awaited; progress is signalled only through the init
            // callback that completes resultSource.
            ProcessWorkflowAsync(workflowSchedulerData, payload, deviceWorkflowCompletion, failureReason, failureDescription,
                () => resultSource.TrySetResult(), cancellationToken);
        }
        catch (Exception e)
        {
            resultSource.TrySetException(e);
        }

        // When the watchdog canceled the source, this await throws TaskCanceledException back to
        // the scheduler.
        await task;
    }
    
    /// <summary>
    /// Runs one queued request. A user configuration run goes straight to the workflow service. A
    /// rule run is first registered (filtered and locked), then tracked as an activity and
    /// executed, and its locks are released afterwards. The init callback is always invoked on the
    /// rule path; on the configuration path it is handed to the strategy, which decides when to
    /// invoke it.
    /// </summary>
    protected async ValueTask<DeviceCollectionWorkflowResult> ProcessWorkflowAsync(IWorkflowSchedulerData workflowSchedulerData, PayloadReadOnly inPayload,
        ActionResultCallback? deviceWorkflowCompletion, 
        ActionRequestFailureReasons failureReason, string? failureDescription,
        System.Action? initCallback,
        CancellationToken cancellationToken)
    {
        int ruleId;

        // Handle configuration sending
        if (workflowSchedulerData.IsConfigurationRunByUser(out var cfgData))
        {
            // This path returns before the try block below, so the outer finally (init callback
            // and failure delivery) does not run for configuration runs; the strategy receives
            // both the callback pair and initCallback instead.
            return await workflowService.RunActionsForDevicesAsync(
                new ConfigurationCollectionWorkflowStrategy(Log, cfgData.ConfigurationName, cfgData.UserId, browserNotificationService, deviceWorkflowCompletion is not null ? (deviceWorkflowCompletion, actionResultTracker)
                        : null, initCallback)
                , inPayload, cancellationToken);
        }

        // Devices listed here get a non-success result in the outer finally. Until registration
        // succeeds it is the full input, so a failure in the rule-data check or in RegisterPayload
        // reports every input device.
        var payloadToFinal = inPayload;

        try
        {
            //Handle rule evaluation operations sending
            if (!workflowSchedulerData.IsRuleEvalData(out var ruleEvalData))
            {
                throw new Exception("Rule Evaluation data was expected here");
            }
            
            ruleId = ruleEvalData.RuleId;
            var ruleName = ruleEvalData.RuleName;
            var ruleType = ruleEvalData.RuleType;
            var initiator = ruleEvalData.Initiator;
            // initiator is passed by ref because the repeat-limit analysis inside RegisterPayload
            // receives it by ref; the value after the call is the one used for tracking and for
            // the workflow strategy.
            var regResult = RegisterPayload(inPayload, ruleId, ref initiator);

            if (deviceWorkflowCompletion is not null)
            {
                // Unknown, banned and repeat-limited devices are reported to the caller before any
                // work starts, because they are not in the registered payload and would otherwise
                // never get a result.
                await NotifyActionSchedulerAboutFailedDevicesAsync(deviceWorkflowCompletion, regResult).ConfigureAwait(false);
            }

            var payload = regResult.Payload;
            payloadToFinal = new PayloadReadOnly(payload);
            
            IActivityContext? activityContext = null;

            try
            {
                LogRegistrationResult(regResult, ruleId);

                // The activity is registered before the failure-reason check, so a request that
                // already failed in the scheduler still produces a recorded activity, which the
                // catch below marks as failed.
                activityContext = ruleActivityTracker.RegisterRule(ruleId, ruleName, ruleType, failureReason).ActivityContext;

                if (failureReason != ActionRequestFailureReasons.None)
                {
                    throw new FailedDuringSchedulingException(failureReason, failureDescription ?? string.Empty);
                }

                // Tracking must start before the empty check below, so that skipped devices are
                // recorded on the activity even when no device remains to run.
                var actionIdToTrackerActionId = StartPayloadTracking(activityContext, regResult, new PayloadReadOnly(payload), regResult.Operations, ruleId, initiator, ruleEvalData.RuleEvalTrigger);
                ruleEvalData.CleanupRuleEvalTrigger();

                // Every device was skipped: the activity is closed and a zero result is returned,
                // while the inner finally still releases nothing and the outer finally reports
                // nothing further.
                if (payload.Count < 1)
                {
                    ruleActivityTracker.CompleteActivity(activityContext!, false);
                    return new DeviceCollectionWorkflowResult(0, 0);
                }
                
                // Runs once per device when its workflow ends. It frees that device's (rule,
                // device) lock and removes the device from the registered payload under the same
                // lock used by RegisterPayload and ReleasePayload, then reports the device,
                // passing result.HasValue as the first flag where the failure paths pass false.
                var workflowStrategy = new RuleDeviceCollectionWorkflowStrategy(new RuleRunCtxOptional(ruleId, initiator.ChainId, null), Log, ruleActivityTracker, activityContext, teleHub, actionIdToTrackerActionId
                    , finalizer: async (workflowCtx, result) =>
                    {
                        lock (lockedRuleDevices)
                        {
                            lockedRuleDevices.Remove((ruleId, workflowCtx.Device.Id));
                            payload.Remove(workflowCtx.Device);
                        }

                        if (deviceWorkflowCompletion is not null)
                        {
                            await actionResultTracker.TryDeliverActionResultAsync(deviceWorkflowCompletion, new ActionResultContext(result.HasValue, true, workflowCtx.Device.Id, null));
                        }
                    },
                    initCallback);
                var workflowResult = await workflowService.RunActionsForDevicesAsync(workflowStrategy, new PayloadReadOnly(payload), cancellationToken);
                ruleActivityTracker.CompleteActivity(activityContext);
                return workflowResult;
            }
            catch (Exception e)
            {
                // activityContext is null only if the failure happened before or inside
                // RegisterRule, in which case there is no activity to mark as failed.
                if (activityContext is not null)
                {
                    // A scheduling failure gets a reason-specific message; any other exception
                    // gets its own message, or the code and parameter for
                    // InvalidArgumentException.
                    if (e is FailedDuringSchedulingException fds)
                    {
                        CompleteActivityAsFailed(activityContext, fds.Reason, fds);
                    }
                    else
                    {
                        CompleteActivityAsFailed(activityContext, e);
                    }
                }
                
                throw;
            }
            finally
            {
                // Removes the locks of devices still in the registered payload, including ones
                // whose finalizer never ran because the run failed or threw.
                ReleasePayload(payload, ruleId);
            }
        }
        finally
        {
            // Invoked on success and failure alike, so the scheduler handler waiting on
            // resultSource is always released for rule runs.
            initCallback?.Invoke();
            
            if (deviceWorkflowCompletion is not null)
            {
                foreach (var deviceId in payloadToFinal.Keys.Select(k => k.Id))
                {
                    await actionResultTracker.TryDeliverActionResultAsync(deviceWorkflowCompletion, new ActionResultContext(false, true, deviceId, null));
                }
            }
        }
    }

    /// <summary>
    /// Reports each skipped device group with its own reason text. A device that is both unknown
    /// and at its repeat limit appears in two groups and is reported twice.
    /// </summary>
    private async ValueTask NotifyActionSchedulerAboutFailedDevicesAsync(ActionResultCallback deviceWorkflowCompletion, PayloadRegistrationResult regResult)
    {
        foreach (var deviceId in regResult.UnknownDeviceIds)
        {
            await actionResultTracker.TryDeliverActionResultAsync(deviceWorkflowCompletion, new ActionResultContext(false, true, deviceId, "Unknown device"));
        }

        foreach (var deviceId in regResult.BannedDeviceIds)
        {
            await actionResultTracker.TryDeliverActionResultAsync(deviceWorkflowCompletion, new ActionResultContext(false, true, deviceId, "Banned device"));
        }

        foreach (var deviceId in regResult.DevicesAtRepeatLimitIds)
        {
            await actionResultTracker.TryDeliverActionResultAsync(deviceWorkflowCompletion, new ActionResultContext(false, true, deviceId, "Repeated device"));
        }
    }

    /// <summary>
    /// Builds the payload for a rule evaluation result: one operation per rule action, indexed by
    /// its position for sequencing, and attached to every target device of that action that exists
    /// in the device cache. For example, actions [A on devices 1 and 2, B on device 2] give device
    /// 1 → [A] and device 2 → [A, B], with A at index 0 and B at index 1.
    /// </summary>
    public PayloadReadOnly UnwrapRuleActions(RuleEvalResult ruleEval, Dictionary<int, Dictionary<string, string>> captured)
    {
        var payload = new Payload();
        using var dbContext = dbContextFactory.CreateNewApplicationDbContext();
            
        for (var i = 0; i < ruleEval.actions.Count; i++)
        {
            var action = ruleEval.actions[i];
            // Input, name and flag handling for the action happens in ValidateAndCreateAction.
            var actionObj = ValidateAndCreateAction(action);
            // Add flow info for sequencing
            var flowIndex = new WorkflowOperationSequentialIndex(i);

            IWorkflowOperation operation;
            // Only the first target device is used to compute display names; the same operation
            // object is then shared by every target device of this action.
            var device = cacheManagerDevice.GetDeviceById(action.actualDeviceIds.FirstOrDefault());

            if (ApplyConfigurationActionBuilder.TryToExtractConfigurationId(actionObj, out var configId))
            {
                // A configuration action expands into a tree of operations whose indexes sit under
                // this action's index, so they remain distinct in the registration dictionary.
                var operations = actionConfigurationService.GetWorkflowOperationTree(
                    dbContext, 
                    configId, 
                    parentIndex: flowIndex, 
                    out var configName);

                // The operations list is rewritten in place so that each leaf carries a
                // device-specific display name.
                for (var j = 0; j < operations.Count; j++)
                {
                    var op = operations[j];
                    operations[j] = ProcOp(device, op);
                }
                
                operation = new WorkflowSubroutine(
                    actionObj, 
                    Flow: action.flow ?? defaultActionFlow,
                    SequentialIndex: flowIndex, 
                    ActionDisplayName: $"Apply Configuration: {configName}", 
                    Operations: operations);
            }
            else
            {
                operation = new WorkflowAction(
                    actionObj, 
                    Flow: action.flow ?? defaultActionFlow, 
                    SequentialIndex: flowIndex, 
                    ActionDisplayName: GetDeviceActionName(device, actionObj));
            }

            foreach (var deviceId in action.actualDeviceIds)
            {
                var currentDevice = cacheManagerDevice.GetDeviceById(deviceId);

                if (currentDevice is null)
                {
                    Log.Error("Rule action {ActionName}. Could not find Device:{DeviceId}", action.actionName, deviceId);
                    continue;
                }

                // Captured values from the rule evaluation for this device are carried with it by
                // wrapping the device, and the wrapper is what becomes the payload key.
                if (captured.ContainsKey(deviceId))
                {
                    currentDevice = new DeviceWithCapturedProperties(currentDevice, captured[deviceId]);
                }
                if (!payload.TryGetValue(currentDevice, out var operations))
                {
                    // Capacity is the number of rule actions, the most operations one device can
                    // receive.
                    operations = new List<IWorkflowOperation>(ruleEval.actions.Count);
                    payload.Add(currentDevice, operations);
                }
                ((List<IWorkflowOperation>)operations).Add(operation);
            }
        }

        return new PayloadReadOnly(payload);
    }

    /// <summary>
    /// Splits the payload into devices that may run now and devices to skip. Unknown devices and
    /// devices at the repeat limit are skipped; the rest are locked for this rule, and a device
    /// whose pair is already locked is reported as banned. Operations are collected from every
    /// device, skipped ones included, so tracking lists all actions of the rule.
    /// </summary>
    private PayloadRegistrationResult RegisterPayload(PayloadReadOnly payload, int ruleId, ref RuleRunInitiator initiator)
    {
        var regDiffPayload = new Payload();
        var allWorkflowOps = new Dictionary<WorkflowOperationSequentialIndex, IWorkflowOperation>();
        var alreadyLockedDeviceIds = new List<int>();
        var unknownDeviceIds = new List<int>();
        var deviceIds = payload.Keys.Select(k => k.Id).ToList();
        // The repeat-limit analysis runs before the lock is taken, over every device id in the
        // payload, including unknown ones.
        var devicesAtRepeatLimitIds = deviceActivityRepeatsService.AnalyzeRuleGetDevicesAtRepeatLimit(ref initiator, ruleId, deviceIds).ToHashSet();

        lock (lockedRuleDevices)
        {
            foreach (var deviceOperationsPair in payload)
            {
                var deviceId = deviceOperationsPair.Key.Id;
                var register = true;

                // An unknown device skips the lock below, so no entry is added to lockedRuleDevices
                // for a device that is not in regDiffPayload.
                if (cacheManagerDevice.GetDeviceById(deviceId) is null)
                {
                    unknownDeviceIds.Add(deviceId);
                    register = false;
                }
                
                // Only a known device below its repeat limit reaches the lock attempt; HashSet.Add
                // returns false when the pair is already present, which marks a concurrent run of
                // the same rule on that device.
                if (!register || devicesAtRepeatLimitIds.Contains(deviceId))
                {
                    register = false;
                }
                else if (!lockedRuleDevices.Add((ruleId, deviceId)))
                {
                    alreadyLockedDeviceIds.Add(deviceId);
                    register = false;
                }

                var operations = deviceOperationsPair.Value;

                if (register)
                {
                    regDiffPayload.Add(deviceOperationsPair.Key, operations);
                }

                foreach (var op in operations)
                {
                    // TryAdd keeps the first operation per sequential index, so an operation
                    // shared by several devices is listed once. Example: two devices each holding
                    // the operations at index 0 and 1 yield two entries, not four.
                    allWorkflowOps.TryAdd(op.SequentialIndex, op);

                    if (op.IsSubroutine(out var subroutine))
                    {
                        foreach (var innerOp in subroutine.GetDescendants())
                        {
                            allWorkflowOps.TryAdd(innerOp.SequentialIndex, innerOp);
                        }
                    }
                }
            }
        }

        return new PayloadRegistrationResult(
            regDiffPayload, 
            [.. allWorkflowOps.Values], 
            alreadyLockedDeviceIds, 
            unknownDeviceIds, 
            devicesAtRepeatLimitIds);
    }

    /// <summary>
    /// Removing a pair that is absent is harmless; the finalizer may already have removed it for
    /// devices that completed.
    /// </summary>
    private void ReleasePayload(Payload payload, int ruleId)
    {
        lock (lockedRuleDevices)
        {
            foreach (var deviceOperationsPair in payload)
            {
                _ = lockedRuleDevices.Remove((ruleId, deviceOperationsPair.Key.Id));
            }
        }
    }
    
    /// <summary>
    /// Recursively rebuilds an operation for one device: a subroutine is copied with each child
    /// processed the same way, and a leaf gets a display name computed from the device and its
    /// action.
    /// </summary>
    private IWorkflowOperation ProcOp(IDevice device, IWorkflowOperation operation)
    {
        if (operation.IsSubroutine(out var subr))
        {
            operation = subr with
            {
                Operations = [.. subr.Operations.Select(x => ProcOp(device, x))]
            };


            return operation;
        }
        
        return operation.WithActionDisplayName(GetDeviceActionName(device, operation.Action));
    }

    /// <summary>
    /// Carries the scheduler's failure reason from the check in ProcessWorkflowAsync to its catch
    /// block, which chooses the failure message by that reason.
    /// </summary>
    private class FailedDuringSchedulingException(ActionRequestFailureReasons reason, string message) : Exception(message)
    {
        public ActionRequestFailureReasons Reason { get; private set; } = reason;
    }
    
    /// <summary>
    /// Records everything about a rule run on the activity and returns a map from each operation's
    /// sequential index to its tracker action id for the workflow strategy. The order is fixed:
    /// actions, devices, skipped devices and trigger info are added first; then the rule is marked
    /// initialized; only after that are the skipped devices marked as failed.
    /// </summary>
    private IReadOnlyDictionary<WorkflowOperationSequentialIndex, int> StartPayloadTracking(IActivityContext activityContext, in PayloadRegistrationResult regResult, PayloadReadOnly payload, IReadOnlyList<IWorkflowOperation> workflowOperations, int ruleId, RuleRunInitiator initiator, RuleEvalTrigger? ruleEvalTrigger)
    {
        var actionKeyIndex = 0;
        var workflowOperationIndexToActionId = new Dictionary<WorkflowOperationSequentialIndex, int>();


        foreach (var operation in workflowOperations)
        {
            // Keys are made unique by position, e.g. operations named "Reboot", "Reboot" and
            // "Ping" give keys "Reboot", "Reboot:1" and "Ping:2".
            var actionKey = BuildActionKey(operation.ActionDisplayName, actionKeyIndex++);
            var trackerAction = ruleActivityTracker.AddAction(activityContext, operation.ActionDisplayName, actionKey);
            
            // Add does not hit a duplicate key here, because the operations come from a dictionary
            // keyed by sequential index.
            workflowOperationIndexToActionId.Add(operation.SequentialIndex, trackerAction.Id);
        }
        
        foreach (var device in payload.Keys)
        {
            ruleActivityTracker.AddDevice(activityContext, device.Id, GetDeviceName(device.Id));
        }
        
        var bannedDeviceIdsTranslated = Array.Empty<int>();
        var unknownDeviceIdsTranslated = Array.Empty<int>();
        var repliedDeviceIdsTranslated = Array.Empty<int>();

        if (regResult.BannedDeviceIds.Count > 0)
        {
            // Skipped devices are added to the activity as well, and the ids returned by the
            // tracker, not the device ids, are what the failure calls below take.
            bannedDeviceIdsTranslated = [.. regResult.BannedDeviceIds.Select(deviceId => ruleActivityTracker.AddDevice(activityContext, deviceId, GetDeviceName(deviceId)).Id)];
        }

        if (regResult.UnknownDeviceIds.Count > 0)
        {
            unknownDeviceIdsTranslated = [.. regResult.UnknownDeviceIds.Select(deviceId => ruleActivityTracker.AddDevice(activityContext, deviceId, GetDeviceName(deviceId)).Id)];
        }

        if (regResult.DevicesAtRepeatLimitIds.Count > 0)
        {
            repliedDeviceIdsTranslated = [.. regResult.DevicesAtRepeatLimitIds.Select(deviceId => ruleActivityTracker.AddDevice(activityContext, deviceId, GetDeviceName(deviceId)).Id)];
        }

        // The trigger's key continues the numbering after the operations; with three operations
        // its index is 3.
        ProcessRuleEvalTrigger(ruleId, ruleEvalTrigger, activityContext, workflowOperationIndexToActionId.Count);

        //All parts of the rule run activity were registered we can proceed with the completion
        ruleActivityTracker.SetRuleInitialized(activityContext);
        
        if (bannedDeviceIdsTranslated.Length > 0)
        {
            ruleActivityTracker.ProcessFailedDevices(activityContext, bannedDeviceIdsTranslated, "Not started as the previous rule run is still ongoing for the device", ActivityTrackingResultCode.Unknown);
        }

        if (unknownDeviceIdsTranslated.Length > 0)
        {
            ruleActivityTracker.ProcessFailedDevices(activityContext, unknownDeviceIdsTranslated, "Not started as the id of the device is unknown", ActivityTrackingResultCode.Unknown);
        }

        if (repliedDeviceIdsTranslated.Length > 0)
        {
            // Repeat-limited devices are failed through the repeats service rather than
            // ProcessFailedDevices, which receives the rule id and initiator as well.
            deviceActivityRepeatsService.TrackActivityFailedForDevices(ruleActivityTracker, activityContext, ruleId, repliedDeviceIdsTranslated, initiator);
        }

        return workflowOperationIndexToActionId;
    }

    /// <summary>
    /// For a rule triggered by an action response, adds the triggering device, action name and
    /// response message to the activity. Any exception is logged and swallowed, so trigger info can
    /// never stop the rule run.
    /// </summary>
    private void ProcessRuleEvalTrigger(int ruleId, RuleEvalTrigger? ruleEvalTrigger, IActivityContext activityContext, int actionKeyIndex)
    {
        try
        {
            if (ruleEvalTrigger?.actionResponseTrigger is not null)
            {
                var triggerDeviceId = ruleEvalTrigger.deviceIdTrigger;
                
                // An unknown trigger device is only logged; the run continues with the placeholder
                // name, and the action name then falls back to the action id.
                if (!GetDeviceName(triggerDeviceId, out var deviceName, out var device))
                {
                    Log.Error("Sequential Rule:{RuleEvalRuleId}. Could not find trigger Device:{TriggerDeviceId}", ruleId, triggerDeviceId);
                }
                
                var triggerAction = ruleEvalTrigger.actionResponseTrigger;
                var actionName = GetDeviceActionName(device, triggerAction.ActionId, triggerAction.ActionName);
                
                var actionKey = BuildActionKey(actionName, actionKeyIndex++);
                var msgBuilder = new RuleResultMessageBuilder();
                msgBuilder.SetActionResponseInfo(triggerAction);

                ruleActivityTracker.AddRuleEvaluationTriggerInfo(activityContext, triggerDeviceId, deviceName, actionName, actionKey, msgBuilder.ToString(), triggerAction.Success);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Sequential Rule:{RuleEvalRuleId} (aid:{ActivityContextActivityId}). Failed to add an information about the rule evaluation trigger", ruleId, activityContext.ActivityId);
        }
    }
    
    private Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action ValidateAndCreateAction(ResultAction resultAction)
    {
        // Only inputs with at least one value are kept, and each becomes its id mapped to its
        // first value. Null inputs give a null dictionary; two inputs sharing an id make
        // ToDictionary throw.
        Dictionary<string, string>? actionInputs = resultAction.inputs?
            .Where(c => c.Value.Values is not null && c.Value.Values.Any())
            .ToDictionary(x => x.Value.Id, x => x.Value.Values[0]);

        var action = actionCreationService.CreateAction(resultAction.actionName, resultAction.actionName, actionInputs);

        action.Name = resultAction.actionName;
        // Only the data-collection flag from this call is used; the extracted id is discarded.
        ActionNameHelper.ExtractActonId(resultAction.actionName, out var isDataCollection);
        action.IsDataCollection = isDataCollection;
        return action;
    }

    private void CompleteActivityAsFailed(IActivityContext activityContext, Exception ex)
    {
        var errMessage = ex is InvalidArgumentException invalidArgumentException ? $"Error: {invalidArgumentException.ErrorCode}, {invalidArgumentException.Parameter}" : ex.Message;
        CompleteActivityAsFailedInternal(activityContext, errMessage, ActivityTrackingResultState.Failed);
    }
    
    private void CompleteActivityAsFailed(IActivityContext activityContext, ActionRequestFailureReasons reason, Exception ex)
    {
        // Expired and Overloading get dedicated texts; every other reason appends its code to the
        // exception message.
        string message = reason switch
        {
            ActionRequestFailureReasons.Expired => "Failed to start workflow, action request processing timeout: " + ex.Message,
            ActionRequestFailureReasons.Overloading => "Failed to start workflow, action request queue is overloaded: " + ex.Message,
            _ => $"Failed to start workflow: {ex.Message} (code: {reason})"
        };
        
        CompleteActivityAsFailedInternal(activityContext, message, ActivityTrackingResultState.Failed);
    }
    
    private void CompleteActivityAsFailedInternal(IActivityContext activityContext, string errMessage, ActivityTrackingResultState resultState)
    {
        ruleActivityTracker.CompleteActivity(activityContext, true, errMessage, resultState);
    }
    
    /// <summary>
    /// Returns false with a placeholder name and a null device when the id is not in the device
    /// cache.
    /// </summary>
    private bool GetDeviceName(int deviceId, out string deviceName, out IDevice device)
    {
        device = cacheManagerDevice.GetDeviceById(deviceId);
        
        if (device is null)
        {
            deviceName = $"Unknown device with id {deviceId}";
            return false;
        }
        
        deviceName = device.Name;
        return true;
    }
    
    /// <summary>
    /// Without a device there is nothing to resolve a device-specific name from, so the raw action
    /// id is shown.
    /// </summary>
    private string GetDeviceActionName(IDevice device, Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action)
    {
        return device is null
            ? action.Id
            : ActionNameHelper.GetDeviceActionName(deviceTypesInMemoryService, profileAndStateParserService, device, action.Id, action.Name);
    }
    
    private string GetDeviceActionName(IDevice device, string actionId, string actionName)
    {
        return device is null 
            ? actionId 
            : ActionNameHelper.GetDeviceActionName(deviceTypesInMemoryService, profileAndStateParserService, device, actionId, actionName);
    }
    
    private static void LogRegistrationResult(PayloadRegistrationResult regResult, int ruleId)
    {
        if (regResult.UnknownDeviceIds.Count > 0)
        {
            // At most the first ten unknown ids are written to the log, with the full count
            // alongside.
            Log.Error("Sequential Rule:{RuleId}. Could not find {Count} device(s): {DeviceId}...", ruleId, regResult.UnknownDeviceIds.Count, string.Join(",", regResult.UnknownDeviceIds.Take(10)));
        }

        if (regResult.BannedDeviceIds.Count > 0)
        {
            Log.Information("Rule:{RuleEvalRuleId} was not started for {Count} devices as the previous run is still ongoing.", ruleId, regResult.BannedDeviceIds.Count);
        }
    }
    
    private string GetDeviceName(int deviceId)
    {
        return cacheManagerDevice.GetDeviceById(deviceId)?.Name ?? $"Unknown device with id {deviceId}";
    }
    
    private static string BuildActionKey(string actionId, int actionKeyIndex)
    {
        // Index 0 or below keeps the plain name, so the first action has no suffix.
        return actionKeyIndex <= 0 ? actionId : $"{actionId}:{actionKeyIndex}";
    }

    /// <summary>
    /// The report's only inner report comes from the rule activity tracker.
    /// </summary>
    public Dratavo.Connect.Common.Diagnostics.DiagnosticReport GetDiagnosticReport()
    {
        var report = new Dratavo.Connect.Common.Diagnostics.DiagnosticReport(nameof(WorkflowSchedulerService));
        report.InnerReports.Add(ruleActivityTracker.GetDiagnosticReport());

        return report;
    }
}
