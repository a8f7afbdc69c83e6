namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// Represents the health and readiness status of a Management Server node within a cluster,
/// indicating availability for failover scenarios.
/// </summary>
public enum ClusterMsHealthStatus
{
    /// <summary>
    /// The Management Server is running and healthy.
    /// </summary>
    Running = 0,

    /// <summary>
    /// The Management Server is not running.
    /// </summary>
    NotRunning = 1,

    /// <summary>
    /// The Management Server is running but is not yet ready to perform failover.
    /// </summary>
    RunningNotReadyForFailover = 2,

    /// <summary>
    /// A health check is currently in progress.
    /// </summary>
    CheckingInProgress = 3
}
