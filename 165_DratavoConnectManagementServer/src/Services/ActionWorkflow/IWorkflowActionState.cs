/*
 * Internal per-action state: its operation, a status setter, a fail go-to counter increment
 * returning bool, and subroutine results.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

internal interface IWorkflowActionState
{
    IWorkflowOperation Operation { get; }
    bool IncreaseFailGoToCounter();
    void SetStatus(WorkflowActionStatus status);
    void InsertCompletedSubroutine(DeviceWorkflowResult subroutineResult);
}
