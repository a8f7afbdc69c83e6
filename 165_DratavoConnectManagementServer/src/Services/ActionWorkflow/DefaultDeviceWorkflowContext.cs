using System.Threading.Tasks;
using System.Threading;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// Minimal per-device context. Operations run through the shared runner, and no execution tracking
/// or progress messages are produced.
/// </summary>
internal record DefaultDeviceWorkflowContext(
    IDeviceOperationRunner OperationRunner,
    IDevice Device,
    IReadOnlyList<IWorkflowOperation> Operations) : IDeviceWorkflowContext
{
    /// <summary>
    /// Returns a copy with the new operations; the runner and device are kept.
    /// </summary>
    public IDeviceWorkflowContext WithOperations(IReadOnlyList<IWorkflowOperation> operations) => this with { Operations = operations };

    /// <summary>
    /// -1 means no execution record was created. CompleteExecutionTracking ignores it.
    /// </summary>
    public int StartExecutionTracking(IWorkflowOperation workflowOperation) => -1;

    /// <summary>
    /// The device argument is queued, not the context's Device.
    /// </summary>
    public Task<DeviceActionResult> ExecuteDeviceOperationAsync(IWorkflowOperation operation, IDevice device, CancellationToken cancellationToken) => OperationRunner.Enqueue(operation, device, cancellationToken);

    /// <summary>
    /// Empty because no execution record is ever started.
    /// </summary>
    public void CompleteExecutionTracking(int executionId, IWorkflowOperation workflowOperation, ActivityTrackingResultState actionPerDeviceResultState, ActivityTrackingResultState executionResultState, string infoMessage)
    {
    }

    public void OnWorkflowCompleted(DeviceWorkflowResult workflowResult)
    {
        // No need to report progress on the client
    }

    public void OnOperationStarting(IWorkflowOperation operation)
    {
        // No need to communicate message "OnWorkflowOperationStarting" on the client
    }

    public void OnOperationCompleted(IWorkflowOperation operation, WorkflowOperationResponse operationResult)
    {
        // No need to communicate message "OnWorkflowOperationCompleted" on the client
    }
    public void OnOperationGoTo(IWorkflowOperation operation, int newIndex)
    {
        // No need to communicate message "OnOperationGoTo" on the client
    }

    public void OnOperationInterruption(IWorkflowOperation operation, WorkflowOperationResponse operationResult)
    {
        // No need to communicate message "OnOperationInterruption" on the client
    }

    public void OnOperationRetry(IWorkflowOperation operation, int remainingAttempts)
    {
        // No need to communicate message "OnOperationRetry" on the client
    }
}
