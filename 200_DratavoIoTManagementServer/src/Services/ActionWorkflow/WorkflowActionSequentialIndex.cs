namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// Represents a sequential index for configuration actions in the workflow actions, if "Run Configuration" type of action is involved.
/// In similar way it tracks "Run Health check".
/// </summary>
/// <param name="PrimaryIndex">
/// The primary sequential index of the action within the sequence.
/// </param>
/// <param name="ConfigurationSubIndex">
/// The secondary sequential index of the action within the configuration level. This parameter is an integer nullable.
/// </param>
internal readonly record struct WorkflowActionSequentialIndex(
    int PrimaryIndex,
    int? ConfigurationSubIndex)
{
    /// <summary>
    /// Both indices are zero-based and shown one-based. Example: (2, 0) displays as "3
    /// (configuration action number: 1)".
    /// </summary>
    public string ToDisplayString()
        => ConfigurationSubIndex == null
            ? $"{PrimaryIndex + 1}"
            : $"{PrimaryIndex + 1} (configuration action number: {ConfigurationSubIndex.Value + 1})";
}
