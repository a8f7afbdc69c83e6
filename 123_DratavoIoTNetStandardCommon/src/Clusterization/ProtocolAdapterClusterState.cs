namespace Dratavo.IoT.NetStandardCommon.Clusterization
{
    /// <summary>
    /// An enum describing the different potential cluster instance states of a protocol adapter. 
    /// These states are primarily stored in the db for tracking and configuration carrying purposes
    /// hence do consider before changing the numbering in these enums.
    /// </summary>
    public enum ProtocolAdapterClusterState
    {
        /// <summary>
        /// On an instance with the value of this enum, the cluster services wait for the
        /// cluster orchestration configurations to be set (i.e, either ClusterRole enum or
        /// IPs and Ports of clustered instances at which point these instances can either announce
        /// themselves as clustered pas or standby healthy for such configurations .
        /// </summary>
        NotRunning = 0,

        /// <summary>
        /// On an instance with the value of this enum, NotRunning state had been initially reached and the cluster orchestration logic and cluster
        /// members identification has been initiated but not yet completed
        /// i.e, cluster pa configured with a current ip and port but another one with similar or not similar ip port isn't started
        /// </summary>
        NotInitialized = 1,

        /// <summary>
        /// An enum value denoting that this protocol instance has been created and configured to become
        /// a cluster protocol instance (i.e, was announced by another cluster pa) and has both ip and port for 
        /// another cluster PA also configured at which point the instance can either be used for orchestration or for cluster member
        /// based on role
        /// </summary>
        Available = 2,

        /// <summary>
        /// An enum value denoting that this protocol instance has been created and configured to become
        /// a cluster protocol instance (i.e, was announced by another cluster pa) however the instance either has its ip (not port)
        /// or still lacks both ip and port
        /// </summary>
        OnHold = 3
    }
}
