/*
 * Per-device workflow state and callbacks. It holds the device and its operation list and runs an
 * operation on a device. It receives notifications as operations start, complete, jump to an
 * index, are interrupted or retried with a remaining attempt count, and when the whole workflow
 * completes.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public interface IDeviceWorkflowContext
{
    IDevice Device { get; }
    IReadOnlyList<IWorkflowOperation> Operations { get; }

    /// <summary>
    /// Returns an execution id that CompleteExecutionTracking takes back together with the final
    /// per-device and execution states and an info message.
    /// </summary>
    int StartExecutionTracking(IWorkflowOperation workflowOperation);
    Task<DeviceActionResult> ExecuteDeviceOperationAsync(IWorkflowOperation operation, IDevice device, CancellationToken cancellationToken);
    void CompleteExecutionTracking(int executionId, IWorkflowOperation workflowOperation, ActivityTrackingResultState actionPerDeviceResultState, ActivityTrackingResultState executionResultState, string infoMessage);
    void OnWorkflowCompleted(DeviceWorkflowResult workflowResult);
    void OnOperationStarting(IWorkflowOperation operation);
    void OnOperationCompleted(IWorkflowOperation operation, WorkflowOperationResponse operationResult);
    void OnOperationGoTo(IWorkflowOperation operation, int newIndex);
    void OnOperationInterruption(IWorkflowOperation operation, WorkflowOperationResponse operationResult);
    void OnOperationRetry(IWorkflowOperation operation, int remainingAttempts);
    /// <summary>
    /// Returns a context carrying the given operation list.
    /// </summary>
    IDeviceWorkflowContext WithOperations(IReadOnlyList<IWorkflowOperation> operations);
}
