/*
 * A workflow operation that groups child operations, each of which may itself be a subroutine.
 * GetDescendants flattens the tree depth-first, yielding each child before that child's own
 * descendants. The With methods copy the record, and the copy keeps the same Operations list
 * reference.
 */
using Dratavo.IoT.ProtocolDefinitions.Models;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

using System.Collections.Generic;

using Dratavo.IoT.ManagementServer.Rules.Engine2;

public record WorkflowSubroutine(
    Action Action,
    string ActionDisplayName,
    IReadOnlyList<IWorkflowOperation> Operations,
    ActionFlow Flow,
    WorkflowOperationSequentialIndex SequentialIndex
) : IWorkflowOperation
{
    public bool IsSubroutine(out WorkflowSubroutine subroutine)
    {
        subroutine = this;
        return true;
    }

    public IEnumerable<IWorkflowOperation> GetDescendants()
    {
        // #IMPORTANT: This depends on order. Must be traversed depth-first, left-to-right.
        // So that these always match the normalized sequential index of the same operations.
        foreach (var operation in Operations)
        {
            yield return operation;

            // Recursion goes as deep as the nesting, so children [A, S(B, C), D] yield A, S, B, C,
            // D; the subroutine itself is not included in its own result.
            if (operation.IsSubroutine(out var subroutine))
            {
                foreach (var subOperation in subroutine.GetDescendants())
                {
                    yield return subOperation;
                }
            }
        }
    }

    public IWorkflowOperation WithAction(Action action)
        => this with { Action = action };

    public IWorkflowOperation WithActionDisplayName(string displayName)
        => this with { ActionDisplayName = displayName };
}
