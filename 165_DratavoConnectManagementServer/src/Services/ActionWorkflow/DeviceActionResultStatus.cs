namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// Device action result status.
/// </summary>

public enum DeviceActionResultStatus
{
    /// <summary>
    /// Action Completed Successfully
    /// </summary>
    Success,

    /// <summary>
    /// Action Failed
    /// </summary>
    Failure,

    /// <summary>
    /// Action Cancelled
    /// </summary>
    Cancelled
}
