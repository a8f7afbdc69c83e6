namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Each cluster health status.
/// </summary>
public enum ClusterMsHealthStatus
{
    /// <summary>
    /// When MS service runs and health is checked.
    /// </summary>
    Running = 0,

    /// <summary>
    /// Port is not reachable, so service is down.
    /// </summary>
    NotRunning,

    /// <summary>
    /// This means due to some health issues it's not ready to failover.
    /// </summary>
    RunningNotReadyForFailover,

    /// <summary>
    /// Health info is being fetched.
    /// </summary>
    CheckingInProgress
}
