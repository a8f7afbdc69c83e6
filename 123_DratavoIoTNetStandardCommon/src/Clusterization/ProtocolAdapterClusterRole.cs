namespace Dratavo.IoT.NetStandardCommon.Clusterization
{
    /// <summary>
    /// An enum describing the potential cluster instance roles of a protocol adapter. These roles
    /// are primarily stored in the db for tracking and configuration carrying purposes hence do consider
    /// before changing the numbering in these enums.
    /// </summary>
    public enum ProtocolAdapterClusterRole
    {
        /// <summary>
        /// An enum value denoting that this protocol instance is not assigned with any cluster role
        /// at all. The protocol instance isn't clustered
        /// </summary>
        NotClustered = 0,
        /// <summary>
        /// An enum value denoting that this protocol instance has been created and configured to become
        /// a cluster protocol instance in the future or has it set in an authoritative way to be assigned as one.
        /// </summary>
        Cluster = 1,
        /// <summary>
        /// An enum value denoting that this protocol instance has been created and configured to become
        /// a cluster member protocol instance in the future or has it set in an authoritative way to be assigned as one.
        /// </summary>
        ClusterMember = 2
    }
}
