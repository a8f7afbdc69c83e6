/*
 * Adapts the generic per-device workflow to a rule run for one device, turning workflow events
 * into activity-tracking records and log entries. Each operation's sequential index is looked up
 * in ActionTracks to find its actions-track number, and RuleActivityTracker records executions
 * against that track under the shared ActivityContext. Device operations are handed to
 * OperationRunAggregator's queue rather than run here. At the end of the workflow, actions that
 * were canceled, skipped or never started get an emulated record so they also appear in tracking.
 * The remaining hooks only write Serilog messages, and WithOperations returns a copy that keeps
 * every other member.
 */
using Serilog;
using System;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.ActivityTracking;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// Workflow context for the rule run.
/// <para>
/// Provides scoped operations specifically for the rule execution workflow.
/// </para>
/// </summary>
internal record RuleDeviceWorkflowContext(
    IDevice Device,
    IReadOnlyList<IWorkflowOperation> Operations,
    IReadOnlyDictionary<WorkflowOperationSequentialIndex, int> ActionTracks,
    int RuleId,
    RuleActivityTrackingHelper RuleActivityTracker,
    IActivityContext ActivityContext,
    IDeviceOperationRunner OperationRunAggregator,
    ILogger Log
) : IDeviceWorkflowContext
{
    /// <inheritdoc />
    public int StartExecutionTracking(IWorkflowOperation workflowOperation)
    {
        // The same lookup and exception are repeated in CompleteExecutionTracking and
        // OnWorkflowCompleted, so an operation whose index is missing from ActionTracks fails
        // every tracking call.
        if (ActionTracks.TryGetValue(workflowOperation.SequentialIndex, out var actionsTrack))
        {
            // Only the Id of the started execution is returned; the caller must pass it back as
            // executionId to CompleteExecutionTracking for the same operation.
            return RuleActivityTracker.StartExecution(ActivityContext, actionsTrack, Device.Id, workflowOperation.ActionDisplayName).Id;
        };

        // A missing track is raised as an exception rather than ignored, so the workflow driver
        // sees the failure instead of an untracked action.
        throw new Exception($"Could not find an actions track number for workflow operation #{workflowOperation.SequentialIndex}");
    }

    /// <inheritdoc />
    public Task<DeviceActionResult> ExecuteDeviceOperationAsync(IWorkflowOperation operation, IDevice device, CancellationToken cancellationToken)
    {
        // Returns the runner's task as is; the device argument is forwarded, not the context's own
        // Device property.
        return OperationRunAggregator.Enqueue(operation, device, cancellationToken);
    }

    /// <inheritdoc />
    public void CompleteExecutionTracking(int executionId, IWorkflowOperation workflowOperation, ActivityTrackingResultState actionPerDeviceResultState, ActivityTrackingResultState executionResultState, string infoMessage)
    {
        if (ActionTracks.TryGetValue(workflowOperation.SequentialIndex, out var actionsTrack))
        {
            // Both result states come from the caller: one for the action on this device and one
            // for the execution record opened by StartExecutionTracking.
            RuleActivityTracker.CompleteExecution(ActivityContext, executionId, actionsTrack, Device.Id, actionPerDeviceResultState, executionResultState, infoMessage);
            return;
        }

        throw new Exception($"Could not find an actions track number for workflow operation #{workflowOperation.SequentialIndex}");
    }

    /// <inheritdoc />
    public void OnWorkflowCompleted(DeviceWorkflowResult workflowResult)
    {
        // Only the three statuses tested below produce a record here; actions with any other
        // status are passed over by this loop.
        foreach ((var workflowAction, var resultStatus) in workflowResult.ActionStatuses)
        {
            if (resultStatus is WorkflowActionStatus.Canceled or WorkflowActionStatus.Skipped or WorkflowActionStatus.NeverStarted)
            {
                // Canceled maps to Interrupted, while Skipped and NeverStarted both map to Skipped
                // and differ only in the message, which names the 'goto' reaction for Skipped. The
                // default arm cannot be reached after the status check above and only makes the
                // switch exhaustive.
                var(resultMessage, resultState) = resultStatus switch
                {
                    WorkflowActionStatus.Canceled => (
                        $"Execution of the action #{workflowAction.SequentialIndex.ToDisplayString()} ('{workflowAction.ActionDisplayName}') was cancelled for the device '{Device.Name}'",
                        ActivityTrackingResultState.Interrupted),
                    WorkflowActionStatus.Skipped => (
                        $"Execution of the action #{workflowAction.SequentialIndex.ToDisplayString()} ('{workflowAction.ActionDisplayName}') was skipped for the device '{Device.Name}' " +
                        $"because one of the related actions in the sequence failed, and 'goto' reaction was applied.",
                        ActivityTrackingResultState.Skipped),
                    WorkflowActionStatus.NeverStarted => (
                        $"Execution of the action #{workflowAction.SequentialIndex.ToDisplayString()} ('{workflowAction.ActionDisplayName}') was not triggered for the device '{Device.Name}' " +
                        $"because one of the related actions in the sequence failed.",
                        ActivityTrackingResultState.Skipped),
                    _ => throw new Exception($"Unexpected workflow action status: \"{resultStatus}\"")
                };

                if (ActionTracks.TryGetValue(workflowAction.SequentialIndex, out var actionsTrack))
                {
                    // The same resultState is passed for both state arguments, since no real
                    // execution produced separate per-device and execution states.
                    RuleActivityTracker.EmulateExecution(ActivityContext, workflowAction.ActionDisplayName, actionsTrack, Device.Id, resultState, resultState, resultMessage, true);
                }
                else
                {
                    throw new Exception($"Could not find an actions track number for workflow operation #{workflowAction.SequentialIndex}");
                }
            }
        }
    }

    /// <inheritdoc />
    public void OnOperationStarting(IWorkflowOperation operation)
    {
        // Checking IsEnabled first avoids calling ToDisplayString and building the argument array
        // when debug logging is off.
        if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            Log.Debug("Sequential Rule:{I} is going to start Action:{ActionId} (#{ToDisplayString}) for Device:{DeviceId}",
                RuleId,
                operation.Action.Id,
                operation.SequentialIndex.ToDisplayString(),
                Device.Id);
        }
    }

    /// <inheritdoc />
    public void OnOperationCompleted(IWorkflowOperation operation, WorkflowOperationResponse operationResult)
    {
        // The status text gets the goto target appended in parentheses only when GoTo has a value;
        // for a response with GoTo 3 it is the response's ToString followed by "(3)", otherwise
        // nothing is added.
        if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            Log.Debug("Sequential Rule:{I} has completed Action:{ActionId} (#{ToDisplayString}) for Device:{DeviceId} with Status:{ActionResult}",
                RuleId,
                operation.Action.Id,
                operation.SequentialIndex.ToDisplayString(),
                Device.Id,
                operationResult.ToString() + (operationResult.GoTo.HasValue ? $"({operationResult.GoTo})" : null));
        }
    }

    /// <inheritdoc />
    public void OnOperationGoTo(IWorkflowOperation operation, int newIndex)
    {
        if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            Log.Debug("Action#{ToDisplayString} for Device:{DeviceId} in Rule:{I} resulted in a go to operation to action #{NewIndex}",
                    operation.SequentialIndex.ToDisplayString(), Device.Id, RuleId, newIndex);
        }
    }

    /// <inheritdoc />
    public void OnOperationInterruption(IWorkflowOperation operation, WorkflowOperationResponse operationResult)
    {
        // Interruptions and retries log at Information, above the Debug level used for start,
        // completion and goto events, so they show under a less verbose log configuration.
        if (Log.IsEnabled(Serilog.Events.LogEventLevel.Information))
        {
            Log.Information("Sequential Rule:{I} for Device:{DeviceId} was Interrupted on action#{ToDisplayString} with status: {ActionResultWorkflowActionReaction}",
                RuleId, Device.Id, operation.SequentialIndex.ToDisplayString(), operationResult.WorkflowOperationReaction);
        }
    }
    /// <inheritdoc />
    public void OnOperationRetry(IWorkflowOperation operation, int remainingAttempts)
    {
        // remainingAttempts is logged as received; this context keeps no retry count of its own.
        if (Log.IsEnabled(Serilog.Events.LogEventLevel.Information))
        {
            Log.Information("Retry of Action:{ActionId} for Device:{DeviceId} inside Rule:{I}. Remaining attempts:{RemainingAttempts}",
                operation.Action.Id, Device.Id, RuleId, remainingAttempts);
        }
    }

    /// <inheritdoc />
    public IDeviceWorkflowContext WithOperations(IReadOnlyList<IWorkflowOperation> operations) => this with { Operations = operations };
}
