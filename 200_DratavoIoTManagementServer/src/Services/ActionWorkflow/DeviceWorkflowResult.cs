/*
 * Summarizes one device's workflow run as ordered operation/status pairs, counting all entries and
 * those marked Completed.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

public readonly record struct DeviceWorkflowResult(IReadOnlyList<(IWorkflowOperation Action, WorkflowActionStatus Status)> ActionStatuses)
{
    public int Total => ActionStatuses.Count;

    public int Successful => ActionStatuses.Count(x => x.Status == WorkflowActionStatus.Completed);
}
