/*
 * Supplies the rule-specific hooks for running workflows across a set of devices. It logs the
 * start, completion and per-device timeouts, creates an aggregating operation runner, and builds a
 * rule workflow context for each device. Each device's final result is passed to the injected
 * finalizer. OnStart returns the payload unchanged. The primary-constructor arguments are captured
 * once and shared by every runner and context this instance creates.
 */
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

internal class RuleDeviceCollectionWorkflowStrategy(
    RuleRunCtxOptional ruleRunCtx,
    ILogger log,
    RuleActivityTrackingHelper ruleTracker,
    IActivityContext context,
    IWorkflowTeleHub teleHub,
    IReadOnlyDictionary<WorkflowOperationSequentialIndex, int> actionTracks,
    Func<IDeviceWorkflowContext, DeviceWorkflowResult?, ValueTask> finalizer,
    Action initCallback
) : IDeviceCollectionWorkflowStrategy
{
    public ValueTask<PayloadReadOnly> OnStart(PayloadReadOnly payload)
    {
        log.Information("The action sequence for the Rule:{RuleId} is going to be executed for {DeviceCount} devices", ruleRunCtx.RuleId, payload.Count);
        return ValueTask.FromResult(payload);
    }

    public IDeviceOperationRunner CreateDeviceOperationRunner(IActionFiringService actionFiringService, int aggTimeFrameMs)
    {
        // Each call creates a new aggregator that batches operations within the given millisecond
        // window and shares the rule context, tele hub and init callback.
        return new DeviceOperationRunAggregator(aggTimeFrameMs, actionFiringService, ruleRunCtx, teleHub, initCallback);
    }

    public IDeviceWorkflowContext CreateDeviceWorkflowContext(IDevice device, IReadOnlyList<IWorkflowOperation> operations, IDeviceOperationRunner operationRunner)
    {
        // GetValueOrDefault turns a missing RuleId into 0.
        return new RuleDeviceWorkflowContext(
            device,
            operations,
            actionTracks,
            ruleRunCtx.RuleId.GetValueOrDefault(),
            ruleTracker,
            context,
            operationRunner,
            log);
    }

    public ValueTask OnDeviceWorkflowFinalAsync(IDeviceWorkflowContext deviceWorkflowContext, DeviceWorkflowResult? result)
    {
        // The returned ValueTask comes from the finalizer, so callers await whatever work the
        // finalizer does.
        return finalizer(deviceWorkflowContext, result);
    }

    public void OnComplete(DeviceCollectionWorkflowResult result, PayloadReadOnly payload)
    {
        // This writes through Serilog's static Log, not the injected log instance.
        Log.Information("The action sequence for the Rule:{RuleId} has completed for {DeviceCount} devices", ruleRunCtx.RuleId, payload.Count);
    }

    public void OnDeviceWorkflowTimeout(IDeviceWorkflowContext deviceWorkflowContext, DateTime startTime,
        int timeoutInMinutes)
    {
        // The "O" format writes the start time in round-trip ISO 8601 form.
        log.Error("Rule:{WorkflowCtxRuleId} for Device:{DeviceId} started at {S} has been interrupted due to timeout {WorkflowSettingsMaxWorkflowTimeInMinutes} minutes",
            ruleRunCtx.RuleId,
            deviceWorkflowContext.Device.Id,
            startTime.ToString("O"),
            timeoutInMinutes);
    }
}
