/*
 * Represents a workflow step that nests child operations under one action, so it can sit in the
 * same IWorkflowOperation lists as single actions. Callers tell the kinds apart through
 * IsSubroutine and IsAction.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.Rules.Engine2;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public record WorkflowSubroutine(
    Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action Action,
    string ActionDisplayName,
    IReadOnlyList<IWorkflowOperation> Operations,
    ActionFlow Flow,
    WorkflowOperationSequentialIndex SequentialIndex
) : IWorkflowOperation
{
    public bool IsSubroutine(out WorkflowSubroutine? subroutine)
    {
        subroutine = this;
        return true;
    }

    public bool IsAction(out WorkflowAction? action)
    {
        action = null;
        return false;
    }

    /// <summary>
    /// Walks depth-first in pre-order and lazily: Operations [A, S(B, C), D] yields A, S, B, C, D.
    /// </summary>
    public IEnumerable<IWorkflowOperation> GetDescendants()
    {
        foreach (var operation in Operations)
        {
            yield return operation;

            if (!operation.IsSubroutine(out var subroutine)) continue;

            foreach (var descendant in subroutine!.GetDescendants())
                yield return descendant;
        }
    }

    /// <summary>
    /// The with expression copies this record and replaces one member; the other members, including
    /// Operations, keep their references.
    /// </summary>
    public IWorkflowOperation WithAction(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action)
    {
        return this with { Action = action };
    }

    public IWorkflowOperation WithActionDisplayName(string displayName)
    {
        return this with { ActionDisplayName = displayName };
    }
}
