/*
 * Runs a configuration-collection workflow for one action configuration and user, and plugs those
 * into the generic device-collection workflow. The payload passes through OnStart unchanged.
 * Operations go to a DeviceOperationRunAggregator, which batches them over a time frame, and each
 * device gets a DefaultDeviceWorkflowContext. When a device's workflow ends, the optional callback
 * and tracker pair receives a final result for that device. At completion the user's browser is
 * notified and the run is logged. initCallback is handed to the aggregator, which invokes it at
 * most once, after its first batch.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Communication;
using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public class ConfigurationCollectionWorkflowStrategy(
    ILogger log,
    string actionConfigurationName,
    int userId,
    IBrowserNotificationService browserNotificationService,
    (ActionResultCallback resultCallback, IActionResultTracker resultTracker)? actionNotifier,
    Action initCallback)
    : IDeviceCollectionWorkflowStrategy
{
    public ValueTask<PayloadReadOnly> OnStart(PayloadReadOnly payload)
    {
        log.Information("Workflow initiated by {OwnerName} for {DeviceCount} devices has started", actionConfigurationName, payload.Count);

        return ValueTask.FromResult(payload);
    }

    public IDeviceOperationRunner CreateDeviceOperationRunner(IActionFiringService actionFiringService, int aggTimeFrameMs)
    {
        // Only the user id goes into the run context, and no telemetry hub is passed, so the
        // aggregator skips its telemetry counters.
        return new DeviceOperationRunAggregator(
            aggTimeFrameMs,
            actionFiringService,
            new RuleRunCtxOptional(null, null, userId),
            null,
            initCallback);
    }

    public IDeviceWorkflowContext CreateDeviceWorkflowContext(IDevice device, IReadOnlyList<IWorkflowOperation> operations, IDeviceOperationRunner operationRunner)
    {
        return new DefaultDeviceWorkflowContext(operationRunner, device, operations);
    }

    public async ValueTask OnDeviceWorkflowFinalAsync(IDeviceWorkflowContext deviceWorkflowContext, DeviceWorkflowResult? result)
    {
        // Without a notifier, per-device results are not delivered to any caller.
        if (actionNotifier != null)
        {
            await actionNotifier.Value.resultTracker.TryDeliverActionResultAsync(
                actionNotifier.Value.resultCallback,
                new ActionResultContext(success: result != null, final: true, associatedId: deviceWorkflowContext.Device.Id, description: result == null ? "Unexpected error" : null)
            );
        }
    }

    public void OnDeviceWorkflowTimeout(IDeviceWorkflowContext deviceWorkflowContext, DateTime startTime, int timeoutInMinutes) => log.Error("Workflow initiated by {OwnerName} for Device:{DeviceId} started at {S} has been interrupted due to timeout {WorkflowSettingsMaxWorkflowTimeInMinutes} minutes",
        actionConfigurationName, deviceWorkflowContext.Device.Id, startTime.ToString("O"), timeoutInMinutes);

    public void OnComplete(DeviceCollectionWorkflowResult result, PayloadReadOnly payload)
    {
        // payload.Count is reported as the number of devices the configuration was applied to.
        browserNotificationService.SendActionConfigurationHasApplied(actionConfigurationName, payload.Count, userId);

        log.Information("Workflow initiated by {OwnerName} for {DeviceCount} device(s) completed", actionConfigurationName, payload.Count);
    }
}
