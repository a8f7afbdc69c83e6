/*
 * Internal mutable state of one workflow operation: its status, a fail go-to counter and the
 * results of completed subroutines.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    internal interface IWorkflowActionState
    {

        IWorkflowOperation Operation { get; }

        bool IncreaseFailGoToCounter();
        void SetStatus(WorkflowActionStatus status);
        void InsertCompletedSubroutine(DeviceWorkflowResult subroutineResult);
    }
}
