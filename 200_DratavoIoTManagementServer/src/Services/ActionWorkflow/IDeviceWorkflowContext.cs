using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.Exceptions;
using Dratavo.IoT.ManagementServer.DataStructures.Rules;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.Services.Rules.Engine2;
using Dratavo.IoT.ProtocolDefinitions.Models;
using Dratavo.IoT.SemanticEngine.Models;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    /// <summary>
    /// Per-device execution state and the callbacks fired as its operations run.
    /// </summary>
    public interface IDeviceWorkflowContext
    {
        /// <summary>
        /// Device object that we expect to be touched by <see cref="ExecuteDeviceOperationAsync"/> method
        /// </summary>
        IDevice Device { get; }
        
        /// <summary>
        /// Operations associated with device (includes device operations responsible for this device)
        /// </summary>
        IReadOnlyList<IWorkflowOperation> Operations { get; }

        /// <summary>
        /// Main execution start
        /// </summary>
        int StartExecutionTracking(IWorkflowOperation workflowOperation);
        
        /// <returns>Some enum describing device operation result</returns>
        Task<DeviceActionResult> ExecuteDeviceOperationAsync(
            IWorkflowOperation operation,
            IDevice device,
            CancellationToken cancellationToken
        );

        /// <summary>
        /// Called before final call of <see cref="OnWorkflowCompleted"/> applied to the whole device workflow
        /// </summary>
        void CompleteExecutionTracking(
            int executionId,
            IWorkflowOperation workflowOperation,
            ActivityTrackingResultState actionPerDeviceResultState,
            ActivityTrackingResultState executionResultState,
            string infoMessage
        );
        
        /// <summary>
        /// Save logs to database right after the workflow is completed
        /// </summary>
        void OnWorkflowCompleted(DeviceWorkflowResult workflowResult);

        /// <summary>
        /// Called before each device operation
        /// </summary>
        void OnOperationStarting(IWorkflowOperation operation);

        /// <summary>
        /// Called after each device operation
        /// </summary>
        /// <param name="operation">The operation that has been invoked</param>
        /// <param name="operationResult">The operation result</param>
        void OnOperationCompleted(IWorkflowOperation operation, WorkflowOperationResponse operationResult);
        
        /// <summary>
        /// To be called when going to specific (non neighbour) operation was the result of an operation
        /// </summary>
        /// <param name="operation">The operation that has been invoked</param>
        void OnOperationGoTo(IWorkflowOperation operation, int newIndex);

        /// <summary>
        /// To be called when neighbour operation is not going to be executed to terminate the whole script 
        /// </summary>
        /// <param name="operationResult">The operation result</param>
        void OnOperationInterruption(IWorkflowOperation operation, WorkflowOperationResponse operationResult);
        
        /// <summary>
        /// To be called when new attempt is going to start
        /// </summary>
        /// <param name="operation">The operation that has been invoked</param>
        /// <param name="remainingAttempts">Remaining attempts (if 0 then it's the final attempt)</param>
        void OnOperationRetry(IWorkflowOperation operation, int remainingAttempts);
        
        /// <summary>
        /// Returns new context associated with new operations copied for other device
        /// </summary>
        /// <param name="operations">New set of operations related to other device</param>
        /// <returns>New context</returns>
        IDeviceWorkflowContext WithOperations(IReadOnlyList<IWorkflowOperation> operations);
    }
}
