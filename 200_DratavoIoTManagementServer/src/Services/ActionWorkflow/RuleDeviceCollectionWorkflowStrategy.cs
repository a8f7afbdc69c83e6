/*
 * Adapts one rule run to the device-collection workflow hooks. It logs the start, the completion
 * and per-device timeouts, builds per-device contexts and an aggregating operation runner from the
 * captured rule data, and forwards each device's final result to the supplied finalizer. The
 * payload maps a key per device to that device's operations, and its key count is what the log
 * messages report as the device count.
 */
using Serilog;

using Dratavo.IoT.ManagementServer.DataStructures.Data;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.ActivityTracking;
using Dratavo.IoT.ManagementServer.Services.Actions;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

internal class RuleDeviceCollectionWorkflowStrategy(
    RuleRunCtxOptional ruleRunCtx,
    ILogger log,
    RuleActivityTrackingHelper ruleTracker,
    IActivityContext context,
    IWorkflowTeleHub teleHub,
    IReadOnlyDictionary<WorkflowOperationSequentialIndex, int> actionTracks,
    Func<IDeviceWorkflowContext, DeviceWorkflowResult?, ValueTask> finalizer,
    Action initCallback) : IDeviceCollectionWorkflowStrategy
{
    /// <summary>
    /// The payload is passed through unchanged.
    /// </summary>
    public ValueTask<IReadOnlyDictionary<int, IReadOnlyList<IWorkflowOperation>>> OnStart(IReadOnlyDictionary<int, IReadOnlyList<IWorkflowOperation>> payload)
    {
        log.Information("The action sequence for the Rule:{RuleId} is going to be executed for {DeviceCount} devices", ruleRunCtx.RuleId, payload.Count);
        return ValueTask.FromResult(payload);
    }

    public IDeviceOperationRunner CreateDeviceOperationRunner(IActionFiringService actionFiringService, int aggTimeFrameMs)
    {
        // Each call builds a new aggregator that shares the captured teleHub and initCallback.
        return new DeviceOperationRunAggregator(aggTimeFrameMs, actionFiringService, ruleRunCtx, teleHub, initCallback);
    }

    public IDeviceWorkflowContext CreateDeviceWorkflowContext(IDevice device, IReadOnlyList<IWorkflowOperation> operations, IDeviceOperationRunner operationRunner)
    {
        // A missing rule id becomes 0 through GetValueOrDefault.
        return new RuleDeviceWorkflowContext(device, operations, actionTracks, ruleRunCtx.RuleId.GetValueOrDefault(), ruleTracker, context, operationRunner, log);
    }

    public ValueTask OnDeviceWorkflowFinalAsync(IDeviceWorkflowContext deviceWorkflowContext, DeviceWorkflowResult? result)
    {
        return finalizer(deviceWorkflowContext, result);
    }

    public void OnComplete(DeviceCollectionWorkflowResult result, IReadOnlyDictionary<int, IReadOnlyList<IWorkflowOperation>> payload)
    {
        // Writes through the static Serilog logger rather than the injected one.
        Serilog.Log.Information("The action sequence for the Rule:{RuleId} has completed for {DeviceCount} devices", ruleRunCtx.RuleId, payload.Count);
    }

    public void OnDeviceWorkflowTimeout(IDeviceWorkflowContext deviceWorkflowContext, DateTime startTime, int timeoutInMinutes)
    {
        // The start time is written in the round-trip "O" format.
        log.Error("Rule:{WorkflowCtxRuleId} for Device:{DeviceId} started at {S} has been interrupted due to timeout {WorkflowSettingsMaxWorkflowTimeInMinutes} minutes",
            ruleRunCtx.RuleId, deviceWorkflowContext.Device.Id, startTime.ToString("O"), timeoutInMinutes);
    }
}
