/*
 * A leaf workflow operation holding one action with its display name, flow and sequential index;
 * the With methods return a changed copy and leave the original record as it was.
 */
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

using Dratavo.IoT.ManagementServer.Rules.Engine2;

public record WorkflowAction(
    Action Action,
    string ActionDisplayName,
    ActionFlow Flow,
    WorkflowOperationSequentialIndex SequentialIndex
) : IWorkflowOperation
{
    public bool IsSubroutine(out WorkflowSubroutine subroutine)
    {
        // A leaf always reports false with a null subroutine, so GetDescendants yields it but
        // never recurses into it.
        subroutine = null;
        return false;
    }

    public IWorkflowOperation WithAction(Action action)
        => this with { Action = action };

    public IWorkflowOperation WithActionDisplayName(string displayName)
        => this with { ActionDisplayName = displayName };
}
