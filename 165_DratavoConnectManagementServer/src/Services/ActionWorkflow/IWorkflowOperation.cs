/*
 * One workflow step: a protocol action, a display name, a flow and a sequential index. Try-style
 * checks return true with a non-null out value when the step is a subroutine or an action. The
 * With methods return an operation carrying the new value.
 */
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using System.Diagnostics.CodeAnalysis;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public interface IWorkflowOperation
{
    Action Action { get; }
    string ActionDisplayName { get; }
    ActionFlow Flow { get; }
    WorkflowOperationSequentialIndex SequentialIndex { get; }
    bool IsSubroutine([NotNullWhen(true)] out WorkflowSubroutine subroutine);
    bool IsAction([NotNullWhen(true)] out WorkflowAction action);
    IWorkflowOperation WithAction(Action action);
    IWorkflowOperation WithActionDisplayName(string displayName);
}
