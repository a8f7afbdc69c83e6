using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// An adapter that is up to date at construction starts as Successful; otherwise it starts as
/// Failed, with an attempt count of zero and no remote update start time.
/// </summary>
public class ProtocolAdapterUpdateState(int id, bool isUpToDate, string version)
{
    /// <summary>
    /// PA id.
    /// </summary>
    public int ProtocolAdapterId { get; set; } = id;

    /// <summary>
    /// Last update status.
    /// </summary>
    public ProtocolAdapterUpdateStatus ProtocolAdapterUpdateStatus { get; set; } = isUpToDate ? ProtocolAdapterUpdateStatus.UpToDate : ProtocolAdapterUpdateStatus.Failed;

    /// <summary>
    /// Total number of attempts to update the pa.
    /// </summary>
    public int ProtocolAdapterUpdateAttemptCount { get; set; }

    /// <summary>
    /// Date and time when pa remote update process started.
    /// </summary>
    public DateTimeOffset? RemoteUpdateStartedTimestamp { get; set; }

    /// <summary>
    /// Pa version.
    /// </summary>
    public string Version { get; set; } = version;
}
