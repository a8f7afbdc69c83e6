/*
 * Load record for one protocol adapter during device spreading: Score is the assigned-plus-pending
 * count divided by the adapter's weight, so a lower score means less relative load.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ClusterStructure
{
    public class ClusterAssignedDeviceInfo
    {
        public ClusterAssignedDeviceInfo(int protocolAdapterId, double paWeight, int currentAssignedDeviceCount)
        {
            ProtocolAdapterId = protocolAdapterId;
            // Weights below 1 are raised to 1, so Score never divides by zero; for example, weight
            // 0.5 with 10 devices scores 10, not 20.
            PaWeight = Math.Max(paWeight, 1);
            CurrentAssignedAndPendingDeviceCount = currentAssignedDeviceCount;
        }

        public int ProtocolAdapterId { get; set; }

        public double PaWeight { get; }

        public int CurrentAssignedAndPendingDeviceCount { get; set; }

        public int NumNewDevicesToAssign { get; set; }

        public double WeightFactor => PaWeight;

        public double Score => CurrentAssignedAndPendingDeviceCount / WeightFactor;
    }
}
