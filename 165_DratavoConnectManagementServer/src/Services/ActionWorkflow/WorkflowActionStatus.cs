namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// Workflow Action status.
/// </summary>

public enum WorkflowActionStatus
{
    /// <summary>
    /// Action Completed Successfully
    /// </summary>
    Completed,

    /// <summary>
    /// Action Failed
    /// </summary>
    Failed,

    /// <summary>
    /// Computation after `Go to` predicate - action hasn't started yet
    /// </summary>
    NeverStarted,

    /// <summary>
    /// Skipped due to `Go to` predicate - action hasn't started yet
    /// </summary>
    Skipped,

    /// <summary>
    /// Action Cancelled
    /// </summary>
    Canceled
}
