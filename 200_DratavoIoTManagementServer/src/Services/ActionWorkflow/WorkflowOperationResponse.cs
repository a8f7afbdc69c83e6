/*
 * Pairs a reaction to a workflow operation with an optional jump target, both settable after
 * construction.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

public record struct WorkflowOperationResponse(
    WorkflowOperationReaction WorkflowOperationReaction,
    int? GoTo
)
{
    public WorkflowOperationReaction WorkflowOperationReaction { get; set; } = WorkflowOperationReaction;
    public int? GoTo { get; set; } = GoTo;
}
