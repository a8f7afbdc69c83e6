/*
 * State carried out of a forward allocation pass: per-index values for the reverse pass, a
 * cumulative weight factor and the furthest index reached.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.DataStructures.ClusterStructure
{
    public class ClusterEvenDeviceAllocationForwardPassInfo
    {
        public Dictionary<int, double> StagesForReversePass { get; } = new Dictionary<int, double>();

        public double CumulativeWeightFactor { get; set; }

        public int MaxIndexReached { get; set; }
    }
}
