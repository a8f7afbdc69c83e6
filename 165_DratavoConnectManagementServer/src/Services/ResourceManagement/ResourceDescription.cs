/*
 * Holds immutable limits for one resource type, built from its configuration entry and the
 * processor count.
 */
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    public class ResourceDescription : IResourceDescription
    {
        /// <summary>
        /// Empty keeps default values, so its threshold is 0 and its band bits are 0. Resource
        /// falls back to Empty when given no description.
        /// </summary>
        public static ResourceDescription Empty { get; private set; } = new ResourceDescription();

        public ResourceTypeIds TypeId { get; }

        public long Threshold { get; }

        public long SoftMaintenancePenalty { get; }

        public int ConditionsBorderBits { get; }

        public ResourceDescription(ResourceConfiguration resourceConfiguration, int numberOfCpu)
        {
            TypeId = resourceConfiguration.TypeId;
            // With Threshold 100, ThresholdCpuMultiplier 10 and 8 processors, the threshold is 100
            // + 10*8 = 180.
            Threshold = resourceConfiguration.Threshold + resourceConfiguration.ThresholdCpuMultiplier * numberOfCpu;
            SoftMaintenancePenalty = resourceConfiguration.SoftMaintenancePenalty;
            ConditionsBorderBits = resourceConfiguration.ConditionsBorderBits;
        }

        private ResourceDescription()
        {
        }
    }
}
