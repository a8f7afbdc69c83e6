/*
 * Holds the configured settings for one resource type. ResourceDescription turns them into the
 * effective threshold, penalty and band width.
 */
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    public class ResourceConfiguration
    {
        public ResourceTypeIds TypeId { get; set; }

        public long Threshold { get; set; }

        // Added to the threshold once for every cpu instance
        public long ThresholdCpuMultiplier { get; set; }

        public long SoftMaintenancePenalty { get; set; }

        public int ConditionsBorderBits { get; set; }
    }
}
