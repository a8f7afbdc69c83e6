using System;

namespace Dratavo.Connect.Common.Clusterization

{    public enum ComponentClusterMode
    {
        /// <summary>
        /// Unknown is 0 and the default before a mode is assigned.
        /// </summary>
        Unknown,
        Standby,
        Boss,
        Standalone,
        BossElect,
    }
    
    /// <summary>
    /// Powers of two, so reasons combine; for example, DatabaseNotAccessible | CertificatesMismatch
    /// is 6. AllOk is 0, meaning no reason.
    /// </summary>
    [Flags]
    public enum ComponentClustersDisabledReason : long
    { 
        AllOk = 0,
        ProductVersionMismatch = 1,
        DatabaseNotAccessible = 2,
        CertificatesMismatch = 4,
        ComponentsMismatch = 8,
        UpdatedManually = 16
    }
    
    public enum ProtocolAdapterClusterRole
    {
        NotClustered, 
        Cluster,
        ClusterMember,
        // Name of the column default (not clustered) in the protocol-adapter mapping.
        None = NotClustered
    }

    public enum ProtocolAdapterClusterState
    {
        NotRunning,
        NotInitialized,
        Available,
        OnHold,
        // Name of the column default (up and serving) in the protocol-adapter mapping.
        Running = Available,
        AvailableWithFailedInstance = 4,
        NotClustered = 5,
        Unhealthy = 6,
    }
    
    
}
