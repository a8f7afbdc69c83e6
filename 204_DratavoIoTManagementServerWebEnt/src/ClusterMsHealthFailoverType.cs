namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Failover roll per MS.
/// </summary>
public enum ClusterMsHealthFailoverType
{
    /// <summary>
    /// Active.
    /// </summary>
    Active = 0,

    /// <summary>
    /// First backup.
    /// </summary>
    FirstBackup,

    /// <summary>
    /// Additional backup.
    /// </summary>
    AdditionalBackup
}
