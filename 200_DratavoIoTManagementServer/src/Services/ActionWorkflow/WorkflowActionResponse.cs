namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// Configuration action response.
/// </summary>
internal record struct WorkflowActionResponse(WorkflowActionReaction WorkflowActionReaction, int? GoTo);
