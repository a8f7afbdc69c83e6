/*
 * Carries a WorkflowOperationReaction and an optional GoTo value, which stays null unless
 * supplied; both properties stay settable after construction.
 */
#nullable enable
using Dratavo.Connect.ManagementServer.Rules.Engine2;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public record struct WorkflowOperationResponse(WorkflowOperationReaction WorkflowOperationReaction, int? GoTo = null)
{
    public WorkflowOperationReaction WorkflowOperationReaction { get; set; } = WorkflowOperationReaction;

    public int? GoTo { get; set; } = GoTo;
}
