namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// Defines the role of a Management Server node within a cluster,
/// indicating whether it is the primary (Active) node or a standby (Backup) node waiting to take over.
/// </summary>
public enum ClusterMsHealthFailoverType
{
    /// <summary>
    /// The node is the primary/active Management Server serving requests.
    /// </summary>
    Active = 0,

    /// <summary>
    /// The node is the first backup Management Server, ready to take over if the active node fails.
    /// </summary>
    FirstBackup = 1,

    /// <summary>
    /// The node is an additional backup Management Server in the cluster.
    /// </summary>
    AdditionalBackup = 2
}
