/*
 * Runs a device's ordered list of workflow operations one at a time. Each operation is a local
 * delay, a nested subroutine, or a device action converted for the device's type, and each failure
 * goes through the operation's on-fail flow (interrupt, continue, go-to, or retry followed by
 * another reaction) to decide what runs next. RunDeviceWorkflowAsync calls
 * RunDeviceWorkflowInternalAsync, which walks a DeviceWorkflowState and passes each step to
 * ExecuteWorkflowActionAsync. That method loops over retry attempts, recurses for subroutines or
 * calls ExecuteAndWaitForDeviceActionAsync, and asks ProcessOnFailFlowAsync how to react when an
 * attempt fails. The retry delay list and the delay timer are built once in the constructor,
 * shared by all runs, and the timer is released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow
{
    /// <summary>
    /// Stateless per run: all per-run progress lives in the DeviceWorkflowState and the context
    /// passed in, so concurrent runs share only the settings, the delay list and the delay timer.
    /// </summary>
    internal class DeviceWorkflowFactoryService : IDeviceWorkflowFactoryService, IDisposable
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        private readonly WorkflowSettings workflowSettings;
        /// <summary>
        /// Delay in seconds before each retry, indexed by retry number in RetryDelayAsync; when
        /// there are more retries than entries, the last entry is reused.
        /// </summary>
        private readonly IReadOnlyList<int> incrementalDelaySec;
        private readonly IActionFiringService actionFiringService;
        private readonly IDeviceTypesInMemoryService deviceTypesInMemoryService;
        /// <summary>
        /// Used only for "Global_Delay" actions, with the granularity from settings; it is disposed
        /// together with this service.
        /// </summary>
        private readonly DeviceWorkFlowDelayService deviceWorkFlowDelayTimer;

        public DeviceWorkflowFactoryService(IOptions<WorkflowSettings> workflowSettingsSection, IActionFiringService actionFiringService, IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            workflowSettings = workflowSettingsSection.Value;
            this.actionFiringService = actionFiringService;
            this.deviceTypesInMemoryService = deviceTypesInMemoryService;
            deviceWorkFlowDelayTimer = new("DeviceWorkFlowDelayService", workflowSettings.DelayTimerGranularitySec);

            // Parses a semicolon-separated list and silently drops entries that are not integers
            // or are negative, e.g. "5;10;x;-1;30" gives [5, 10, 30]; a null or blank setting
            // gives an empty list, which means retries follow each other without waiting.
            incrementalDelaySec = string.IsNullOrWhiteSpace(workflowSettings.IncrementalDelayBetweenRetriesSec) ?
                Array.Empty<int>() :
                workflowSettings.IncrementalDelayBetweenRetriesSec
                    .Split(';')
                    .Select(x =>
                    {
                        return int.TryParse(x, out int val) && val >= 0 ?
                            (int?)val :
                            null;
                    })
                    .Where(x => { return x != null; })
                    .Select(x => { return x!.Value; })
                    .ToList();
        }

        // <inheritdoc cref="IDeviceWorkflowFactoryService.RunDeviceWorkflowAsync"/>
        public async Task<DeviceWorkflowResult> RunDeviceWorkflowAsync(
            IDeviceWorkflowContext workflowCtx,
            CancellationToken cancellationToken)
        {
            // The internal run reports early ends (an action exception, a bad go-to index) as a
            // result rather than throwing, so the completion callback still receives the partial
            // result in those cases.
            var workflowResult = await RunDeviceWorkflowInternalAsync(workflowCtx, cancellationToken);
            workflowCtx.OnWorkflowCompleted(workflowResult);
            return workflowResult;
        }

        private async Task<DeviceWorkflowResult> RunDeviceWorkflowInternalAsync(IDeviceWorkflowContext workflowCtx, CancellationToken cancellationToken)
        {
            // The state enumerates the operations' action states in order; a go-to scheduled below
            // changes which state the enumeration yields next, and the fail go-to limit caps how
            // often go-to transitions may be taken on failure.
            var workflowState = new DeviceWorkflowState(workflowCtx, workflowSettings.FailGoToLimit);
            foreach (var workflowActionState in workflowState)
            {
                var workflowOperation = workflowActionState.Operation;
                var action = workflowOperation.Action;

                workflowCtx.OnOperationStarting(workflowOperation);
                WorkflowOperationResponse operationResult;
                try
                {
                    operationResult = await ExecuteWorkflowActionAsync(workflowCtx, workflowActionState, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    operationResult = new WorkflowOperationResponse(WorkflowOperationReaction.Cancel);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "The Action:{ActionId} (#{ToDisplayString}) for the Device:{DeviceId} has thrown the exception",
                        action.Id,
                        workflowOperation.SequentialIndex.ToDisplayString(),
                        workflowCtx.Device.Id);
                    return workflowState.GetCurrentWorkflowResult();
                }

                workflowCtx.OnOperationCompleted(workflowOperation, operationResult);

                // GoTo comes from a failed action whose on-fail flow jumps elsewhere; it must
                // carry an index, and an index the state rejects ends the run after logging.
                if (operationResult.WorkflowOperationReaction == WorkflowOperationReaction.GoTo)
                {
                    var goTo = operationResult.GoTo ?? throw new Exception("Go To index is expected here");
                    if (!workflowState.ScheduleGoToTransition(goTo))
                    {
                        Log.Error("GoTo instruction points to an incorrect index: {NewIndex} from {SequentialIndexPrimaryIndex}", goTo, workflowOperation.SequentialIndex.PrimaryIndex);
                        return workflowState.GetCurrentWorkflowResult();
                    }
                    workflowCtx.OnOperationGoTo(workflowOperation, goTo);
                }
                else if (operationResult.WorkflowOperationReaction != WorkflowOperationReaction.Continue)
                {
                    workflowCtx.OnOperationInterruption(workflowOperation, operationResult);

                    if (operationResult.WorkflowOperationReaction == WorkflowOperationReaction.Cancel)
                    {
                        workflowActionState.SetStatus(WorkflowActionStatus.Canceled);
                    }

                    break;
                }
            }

            return workflowState.GetCurrentWorkflowResult();
        }

        private async ValueTask<WorkflowOperationResponse> ExecuteWorkflowActionAsync(IDeviceWorkflowContext runCtx, IWorkflowActionState workflowActionState, CancellationToken cancellationToken)
        {
            var workflowOperation = workflowActionState.Operation;

            var actionFlow = workflowOperation.Flow;

            // Attempt count: a Retry flow with RetryAttemptLimit 2 gives remainingAttempts 2, so
            // the loop runs with 2, 1 and 0, which is up to three attempts; any other flow gives
            // 0, which is a single attempt.
            var remainingAttempts = actionFlow?.OnFail is ActionFlowReactionRetry onFail && onFail.RetryAttemptLimit > 0 ? onFail.RetryAttemptLimit : 0;

            while (remainingAttempts >= 0)
            {
                // Checked before each attempt and before tracking starts, so an attempt that is
                // never made leaves no tracking record.
                if (cancellationToken.IsCancellationRequested)
                {
                    return new WorkflowOperationResponse(WorkflowOperationReaction.Cancel);
                }
                var activityTrackingId = runCtx.StartExecutionTracking(workflowActionState.Operation);

                RuleResultMessageBuilder? lastExecutionResult = null;

                // Both states start as Failed so that an exception leaves Failed for the finally
                // block to record. distributionResultState becomes Succeeded only on success, and
                // stays Failed for cancelled and failed attempts.
                ActivityTrackingResultState resultState = ActivityTrackingResultState.Failed;
                ActivityTrackingResultState distributionResultState = ActivityTrackingResultState.Failed;


                try
                {
                    DeviceActionResultStatus actionResult;

                    // A subroutine runs its own operations recursively through a context limited
                    // to them, with the same cancellation token. Its result is attached to the
                    // parent's action state.
                    if (workflowOperation.IsSubroutine(out var subroutine))
                    {
                        var subroutineResult = await RunDeviceWorkflowInternalAsync(runCtx.WithOperations(subroutine.Operations), cancellationToken);
                        workflowActionState.InsertCompletedSubroutine(subroutineResult);

                        actionResult = DeviceActionResultStatus.Success;
                        // Aggregates the subroutine statuses: any Failed makes the result Failure,
                        // but the first Canceled wins and stops the scan. For example, [Completed,
                        // Failed, Canceled] gives Cancelled, and [Completed, Failed] gives
                        // Failure.
                        foreach (var (workflowOperationAction, status) in subroutineResult.ActionStatuses)
                        {
                            if (status == WorkflowActionStatus.Failed)
                            {
                                actionResult = DeviceActionResultStatus.Failure;
                            }
                            else if (status == WorkflowActionStatus.Canceled)
                            {
                                actionResult = DeviceActionResultStatus.Cancelled;
                                break;
                            }
                        }

                        (actionResult, lastExecutionResult) = (actionResult, new RuleResultMessageBuilder());

                    }
                    else
                    {
                        (actionResult, lastExecutionResult) =
                            await ExecuteAndWaitForDeviceActionAsync(runCtx, workflowOperation, cancellationToken);
                    }

                    // Stays null only when a retry is still pending; in that case the loop goes
                    // round for another attempt.
                    WorkflowOperationResponse? workflowActionResponse = null;

                    switch (actionResult)
                    {
                        // Success is the only case that records Succeeded for both tracking states
                        // and marks the action Completed, replacing a Failed status left by
                        // earlier attempts.
                        case DeviceActionResultStatus.Success:
                            resultState = ActivityTrackingResultState.Succeeded;
                            distributionResultState = ActivityTrackingResultState.Succeeded;
                            workflowActionResponse = new(WorkflowOperationReaction.Continue);
                            workflowActionState.SetStatus(WorkflowActionStatus.Completed);
                            break;

                        // Cancelled keeps the tracking states at Failed and skips the on-fail
                        // flow, so no retry or go-to happens.
                        case DeviceActionResultStatus.Cancelled:
                            // Do not retry if the action was cancelled
                            lastExecutionResult.AddAdditionalInfoMessage("Cancelled");
                            workflowActionResponse = new(WorkflowOperationReaction.Cancel);
                            break;

                        case DeviceActionResultStatus.Failure:
                        default:
                        {
                            // Result values outside the known three fall through to here and are
                            // logged and treated exactly like Failure.
                            if (actionResult != DeviceActionResultStatus.Failure)
                            {
                                var message = $"Unknown device action result: {actionResult}, will be handled as 'Failure'";
                                Log.Error(message);
                                lastExecutionResult.AddAdditionalInfoMessage(message);
                            }

                            // The action is marked Failed before the on-fail flow runs, so a retry
                            // that later succeeds overwrites this with Completed.
                            workflowActionState.SetStatus(WorkflowActionStatus.Failed);

                            (workflowActionResponse, string infoMessage) =
                                await ProcessOnFailFlowAsync(runCtx, workflowActionState, remainingAttempts);

                            // A non-null response maps to a tracking state: Continue and GoTo
                            // count as Succeeded, Interrupt and GoToOverLimit as Failed. A null
                            // response means another attempt follows, and this attempt's
                            // resultState is recorded as Succeeded while its distribution state
                            // stays Failed.
                            if (workflowActionResponse != null)
                            {
                                resultState = WorkflowReactionToTrackingResultState(workflowActionResponse.Value.WorkflowOperationReaction);
                            }
                            else
                            {
                                resultState = ActivityTrackingResultState.Succeeded;
                            }

                            lastExecutionResult.AddAdditionalInfoMessage(infoMessage);
                            break;
                        }
                    }

                    // A reaction ends the attempt loop here; the finally block still closes
                    // tracking before the value is returned.
                    if (workflowActionResponse != null)
                    {
                        return workflowActionResponse.Value;
                    }
                }
                catch (Exception ex)
                {
                    resultState = ActivityTrackingResultState.Failed;
                    distributionResultState = ActivityTrackingResultState.Failed;
                    lastExecutionResult?.AddAdditionalInfoMessage($"Failed to execute and wait {workflowOperation.ActionDisplayName}: {ex.Message}");
                    throw;
                }
                finally
                {
                    // Runs on every exit from the attempt, whether it returns, throws or loops, so
                    // each tracking record started above is completed exactly once.
                    runCtx.CompleteExecutionTracking(activityTrackingId, workflowActionState.Operation, resultState, distributionResultState, lastExecutionResult?.ToString());
                }


                // Clears the message builder and counts down before the next attempt.
                lastExecutionResult = null;
                remainingAttempts--;
            }

            // When remainingAttempts reaches 0, ProcessOnFailFlowAsync always returns a non-null
            // response or throws, so this line is reached only if that rule breaks.
            throw new Exception("Inconsistent state. Workflow action result should have been evaluated earlier.");
        }

        private async Task<(DeviceActionResultStatus, RuleResultMessageBuilder)> ExecuteAndWaitForDeviceActionAsync(IDeviceWorkflowContext runCtx, IWorkflowOperation operation, CancellationToken cancellationToken)
        {
            var resultMessage = new RuleResultMessageBuilder();

            // Writes the extracted id back onto the operation's Action object, so both the
            // "Global_Delay" check and the later conversion see the normalized id.
            operation.Action.Id = ActionNameHelper.ExtractActonId(operation.Action.Id, out _);

            // A delay is handled locally without conversion or a device call. Its duration must be
            // read from the inputs and be positive; otherwise it fails with an empty message.
            if (operation.Action.Id == "Global_Delay")
            {
                var success = DelayActionBuilder.RetrieveDurationFromAction(operation.Action.Inputs, out var durationSec);

                if (success && durationSec > 0)
                {
                    await deviceWorkFlowDelayTimer.Delay(TimeSpan.FromSeconds(durationSec), cancellationToken);
                    return (DeviceActionResultStatus.Success, resultMessage);
                }

                return (DeviceActionResultStatus.Failure, resultMessage);
            }

            // When conversion fails, the error tuple carries the status to return and the text to
            // add to the result message.
            if (!TryToConvertAction(runCtx, operation.Action, out var actionToRun, out var error))
            {
                resultMessage.AddAdditionalInfoMessage(error.Value.Item2);
                return (error.Value.Item1, resultMessage);
            }

            // The operation is rebuilt around the converted action and sent to the context's
            // executor for this run's device.
            operation = operation.WithAction(actionToRun);

            var result = await runCtx.ExecuteDeviceOperationAsync(operation, runCtx.Device, cancellationToken);

            // The callback description is always recorded; response info is added only when the
            // device returned some.
            resultMessage.SetActionResultCallbackInfo(result.ResultDescription);
            if (result.ActionResponseInfo != null)
                resultMessage.SetActionResponseInfo(result.ActionResponseInfo);
            return (result.DeviceActionResultStatus, resultMessage);
        }


        private async ValueTask<(WorkflowOperationResponse? workflowActionResponse, string infoMessage)> ProcessOnFailFlowAsync(
            IDeviceWorkflowContext runCtx,
            IWorkflowActionState workflowActionState,
            int remainingAttempts)
        {
            var workflowOperation = workflowActionState.Operation;

            WorkflowOperationResponse? workflowActionResponse = null;

            // A missing flow or missing OnFail is treated like Interrupt, so a failure stops the
            // sequence by default.
            switch (workflowOperation.Flow?.OnFail)
            {
                case null:
                case ActionFlowReactionInterrupt:
                    workflowActionResponse = new WorkflowOperationResponse(WorkflowOperationReaction.Interrupt);
                    var infoMessage = $"Action #{workflowOperation.SequentialIndex.ToDisplayString()} ('{workflowOperation.ActionDisplayName}') failed on device '{runCtx.Device.Name}'. The sequence will be interrupted.";
                    return (workflowActionResponse, infoMessage);

                case ActionFlowReactionContinue:
                    workflowActionResponse = new WorkflowOperationResponse(WorkflowOperationReaction.Continue);
                    infoMessage = $"Action #{workflowOperation.SequentialIndex.ToDisplayString()} ('{workflowOperation.ActionDisplayName}') failed on device '{runCtx.Device.Name}'. The sequence will continue from the next action.";
                    return (workflowActionResponse, infoMessage);

                // IncreaseFailGoToCounter reports false once the limit is reached, and then
                // GoToOverLimit ends the run. The message shows GoToIndex + 1 because the index is
                // zero-based, e.g. GoToIndex 2 reads as "action #3".
                case ActionFlowReactionGoTo onFail:
                    if (workflowActionState.IncreaseFailGoToCounter())
                    {
                        workflowActionResponse = new WorkflowOperationResponse(WorkflowOperationReaction.GoTo, onFail.GoToIndex);
                        infoMessage = $"Action #{workflowOperation.SequentialIndex.ToDisplayString()} ('{workflowOperation.ActionDisplayName}') failed on device '{runCtx.Device.Name}'. The sequence will continue from action #{onFail.GoToIndex + 1}.";
                    }
                    else
                    {
                        workflowActionResponse = new WorkflowOperationResponse(WorkflowOperationReaction.GoToOverLimit);
                        infoMessage = $"Action #{workflowOperation.SequentialIndex.ToDisplayString()} ('{workflowOperation.ActionDisplayName}') failed  on device '{runCtx.Device.Name}'. " +
                            $"The sequence will be interrupted since the transition counter has reached its limit ({workflowSettings.FailGoToLimit}).";
                    }
                    return (workflowActionResponse, infoMessage);

                case ActionFlowReactionRetry onFail:
                    // While attempts remain, the context is told about the retry, the configured
                    // delay is awaited, and a null response tells ExecuteWorkflowActionAsync to
                    // loop again.
                    if (remainingAttempts > 0)
                    {
                        runCtx.OnOperationRetry(workflowOperation, remainingAttempts);
                        infoMessage = $"Action #{workflowOperation.SequentialIndex.ToDisplayString()} ('{workflowOperation.ActionDisplayName}') failed on device '{runCtx.Device.Name}' and will be retried (remaining attempts {remainingAttempts}).";

                        await RetryDelayAsync(onFail.RetryAttemptLimit, remainingAttempts);

                        return new(null, infoMessage);
                    }

                    // Once retries are used up, the retry's own OnFail decides the outcome. A
                    // nested Retry or any other type reaches the default and throws. Messages
                    // count RetryAttemptLimit + 1 attempts, e.g. a limit of 2 reads "after 3
                    // attempts".
                    switch (onFail.OnFail)
                    {
                        case null:
                        case ActionFlowReactionInterrupt:
                            workflowActionResponse = new WorkflowOperationResponse(WorkflowOperationReaction.Interrupt);
                            infoMessage = $"Action #{workflowOperation.SequentialIndex.ToDisplayString()} ('{workflowOperation.ActionDisplayName}') failed on device '{runCtx.Device.Name}' after {onFail.RetryAttemptLimit + 1} attempts. The sequence will be interrupted.";
                            return (workflowActionResponse, infoMessage);

                        case ActionFlowReactionContinue:
                            workflowActionResponse = new WorkflowOperationResponse(WorkflowOperationReaction.Continue);
                            infoMessage = $"Action #{workflowOperation.SequentialIndex.ToDisplayString()} ('{workflowOperation.ActionDisplayName}') failed on device '{runCtx.Device.Name}' after {onFail.RetryAttemptLimit + 1} attempts. The sequence will continue from the next action.";
                            return (workflowActionResponse, infoMessage);

                        case ActionFlowReactionGoTo onFailGoTo:
                            if (workflowActionState.IncreaseFailGoToCounter())
                            {
                                workflowActionResponse = new WorkflowOperationResponse(WorkflowOperationReaction.GoTo, onFailGoTo.GoToIndex);
                                infoMessage = $"Action #{workflowOperation.SequentialIndex.ToDisplayString()} ('{workflowOperation.ActionDisplayName}') failed on device '{runCtx.Device.Name}' after {onFail.RetryAttemptLimit + 1} attempts. " +
                                    $"The sequence will continue from action #{onFailGoTo.GoToIndex + 1}.";
                            }
                            else
                            {
                                workflowActionResponse = new WorkflowOperationResponse(WorkflowOperationReaction.GoToOverLimit);
                                infoMessage = $"Action #{workflowOperation.SequentialIndex.ToDisplayString()} ('{workflowOperation.ActionDisplayName}') failed on device '{runCtx.Device.Name}' after {onFail.RetryAttemptLimit + 1} attempts. " +
                                    $"The sequence will be interrupted since the transition counter has reached its limit ({workflowSettings.FailGoToLimit}).";
                            }

                            return new(workflowActionResponse, infoMessage);

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                // The exception passes through ExecuteWorkflowActionAsync, which records the
                // attempt as Failed, and reaches the workflow loop, where it is logged and ends
                // the run.
                default:
                    throw new ArgumentOutOfRangeException("Unknown flow type: " + workflowOperation.Flow!.OnFail?.GetType().Name);
            }
        }

        /// <summary>
        /// Picks the delay by retry number: index = limit - remaining. With limit 3 and delays [5,
        /// 10], the retries at remaining 3, 2 and 1 use indexes 0, 1 and 2, where 2 is clamped to
        /// 1, giving waits of 5, 10 and 10 seconds. The wait takes no cancellation token, so a
        /// cancellation requested during it is seen at the next attempt's check.
        /// </summary>
        private async ValueTask RetryDelayAsync(int limit, int remaining)
        {
            if (remaining > 0 && incrementalDelaySec.Count >= 1)
            {
                int index = limit - remaining;
                if (index >= 0)
                {
                    if (index >= incrementalDelaySec.Count)
                    {
                        index = incrementalDelaySec.Count - 1;
                    }
                    await Task.Delay(TimeSpan.FromSeconds(incrementalDelaySec[index]));
                }
            }
        }

        /// <summary>
        /// Null and any reaction other than Continue or GoTo map to Failed.
        /// </summary>
        private static ActivityTrackingResultState WorkflowReactionToTrackingResultState(WorkflowOperationReaction? reactionId) =>
             reactionId switch
             {
                 WorkflowOperationReaction.Continue or WorkflowOperationReaction.GoTo => ActivityTrackingResultState.Succeeded,
                 _ => ActivityTrackingResultState.Failed,
             };

        /// <summary>
        /// Looks up the device's type, converts the action for a one-device list, and requires
        /// exactly one converted action. Every failure, including thrown exceptions, is returned as
        /// a Failure error with a message rather than thrown. A regex timeout is logged with its
        /// pattern and timeout.
        /// </summary>
        private bool TryToConvertAction(
            IDeviceWorkflowContext runCtx,
            Action action,
            [NotNullWhen(true)] out Action? actionToRun,
            [NotNullWhen(false)] out (DeviceActionResultStatus, string)? error)
        {
            actionToRun = null;
            var deviceType = deviceTypesInMemoryService.FindById(runCtx.Device.DeviceTypeId);

            if (deviceType != null)
            {
                try
                {
                    if (!actionFiringService.ConvertAction(action, deviceType, new List<IDevice> { runCtx.Device }, out var convertedActionRunInfo, out var errorMessage))
                    {
                        var deviceInfo = $"Skipping execution of action:{action.Id} for device type {deviceType.InternalId}. Reason: {errorMessage}";
                        Log.Information(deviceInfo);
                        error = (DeviceActionResultStatus.Failure, deviceInfo);
                        return false;
                    }

                    if (convertedActionRunInfo.ActionsForDevices.Count != 1)
                    {
                        var deviceErrorInfo = $"Could not properly convert action Action:{action.Id}.";
                        Log.Error(deviceErrorInfo);
                        error = (DeviceActionResultStatus.Failure, deviceErrorInfo);
                        return false;
                    }

                    actionToRun = convertedActionRunInfo.ActionsForDevices.First().Key;
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException regexEx)
                {
                    Log.Error(regexEx,
                        "[REGEX-TIMEOUT] TryToConvertAction. DeviceId={DeviceId} DeviceType={DeviceType} ActionId={ActionId} Pattern=\"{Pattern}\" Timeout={Timeout}",
                        runCtx.Device.Id, deviceType.InternalId, action?.Id, regexEx.Pattern, regexEx.MatchTimeout);
                    error = (DeviceActionResultStatus.Failure, regexEx.Message);
                    return false;
                }
                catch (Exception ex)
                {
                    Log.Error(ex,
                        "Unexpected error in TryToConvertAction. DeviceId={DeviceId} DeviceType={DeviceType} ActionId={ActionId}",
                        runCtx.Device.Id, deviceType.InternalId, action?.Id);
                    error = (DeviceActionResultStatus.Failure, ex.Message);
                    return false;
                }
            }
            else
            {
                var deviceErrorInfo = $"Could not find DeviceType:{runCtx.Device.DeviceTypeId} for Device:{runCtx.Device.Id}";
                Log.Error(deviceErrorInfo);
                error = (DeviceActionResultStatus.Failure, deviceErrorInfo);
                return false;
            }

            // On success the error is cleared and actionToRun holds the single converted action.
            error = default;
            return true;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Only the delay timer holds resources; the injected services are not disposed here.
            deviceWorkFlowDelayTimer.Dispose();
        }
    }
}
