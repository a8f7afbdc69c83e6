/*
 * Status of one workflow action, set through IWorkflowActionState.SetStatus.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    public enum WorkflowActionStatus
    {
        Completed,
        Failed,
        NeverStarted,
        Skipped,
        Canceled,
    }
}
