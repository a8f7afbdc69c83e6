/*
 * Tracks one adapter's cluster and physical ids, which are fixed at construction, and its mutable
 * cluster role and last promotion attempt time.
 */
using System;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class ProtocolAdapterClusterRoleInfo
    {
        public ProtocolAdapterClusterRoleInfo(int clusterProtocolAdapterId, int physicalProtocolAdapterId)
        {
            ClusterProtocolAdapterId = clusterProtocolAdapterId;
            PhysicalProtocolAdapterId = physicalProtocolAdapterId;
            ClusterPaRole = ClusterPaRole.Worker;
            // DateTimeOffset.MinValue is earlier than any real time, so any comparison with a real
            // attempt time finds it older.
            LastPromotionAttemptUtc = DateTimeOffset.MinValue;
        }

        public int ClusterProtocolAdapterId { get; }

        public int PhysicalProtocolAdapterId { get; }

        public ClusterPaRole ClusterPaRole { get; set; }

        public DateTimeOffset LastPromotionAttemptUtc { get; set; }
    }
}
