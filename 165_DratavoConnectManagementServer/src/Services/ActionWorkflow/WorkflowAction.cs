using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// An operation in workflow that represents a single action to be executed
/// </summary>
public record WorkflowAction(
    Action Action,
    string ActionDisplayName,
    ActionFlow Flow,
    WorkflowOperationSequentialIndex SequentialIndex
) : IWorkflowOperation
{
    /// <inheritdoc />
    public bool IsSubroutine(out WorkflowSubroutine? subroutine)
    {
        // A single action is never a subroutine, so this returns false with a null out value.
        subroutine = null;
        return false;
    }

    /// <inheritdoc />
    public bool IsAction(out WorkflowAction? action)
    {
        // Always true. The out parameter receives this action.
        action = this;
        return true;
    }

    /// <inheritdoc />
    public IWorkflowOperation WithAction(Action action) => this with { Action = action };

    /// <inheritdoc />
    public IWorkflowOperation WithActionDisplayName(string displayName) => this with { ActionDisplayName = displayName };
}
