namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// Defines a reaction on operation result for further workflow proceeding
/// </summary>
public enum WorkflowOperationReaction
{
    /// <summary>
    /// No reaction is required
    /// </summary>
    Continue,

    /// <summary>
    /// Interrupt the devoice workflow
    /// </summary>
    Interrupt,

    /// <summary>
    /// Cancel the workflow for the current device
    /// </summary>
    Cancel,

    /// <summary>
    /// Jump to another operation or interrupt the wf - depending on a current arithmetic computation state
    /// </summary>
    GoTo,

    /// <summary>
    /// Jump to another operation or interrupt the wf using IncreaseFailGoToCounter method outcome
    /// </summary>
    GoToOverLimit
}
