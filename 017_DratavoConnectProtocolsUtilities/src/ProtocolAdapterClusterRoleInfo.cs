/*
 * Records a protocol adapter's cluster id and physical id, both fixed at construction, along with
 * its current cluster role and the time of its last promotion attempt.
 */
using System;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class ProtocolAdapterClusterRoleInfo
    {
        public ProtocolAdapterClusterRoleInfo(int clusterProtocolAdapterId, int physicalProtocolAdapterId)
        {
            ClusterProtocolAdapterId = clusterProtocolAdapterId;
            PhysicalProtocolAdapterId = physicalProtocolAdapterId;
            // Every new instance starts as a Worker, with MinValue standing for no promotion
            // attempt yet.
            ClusterPaRole = ClusterPaRole.Worker;
            LastPromotionAttemptUtc = DateTimeOffset.MinValue;
        }
        public int ClusterProtocolAdapterId { get; }
        public int PhysicalProtocolAdapterId { get; }
        public ClusterPaRole ClusterPaRole { get; set; }
        public DateTimeOffset LastPromotionAttemptUtc { get; set; }
    }
}
