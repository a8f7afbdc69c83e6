using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.Installer.Common.Configuration;

namespace Dratavo.Connect.Installer.Common.Actions
{
    public static class HardwareProfileEvaluator
    {
        // Establish clean constants for Mi to remove hardware math magic numbers
        private const int MinVCpusForEnhanced = 4;
        /// <summary>
        /// 15,360 MiB is 15 × 1024, i.e. 15 GiB.
        /// </summary>
        private const long MinRamMiBForEnhanced = 15_360L;

        /// Evaluates the local sizing environment to determine if it meets the "Enhanced" Tier threshold.
        /// Delegates memory detection to PerformanceInfo.
        public static PerformanceProfileType GetRecommendedProfile()
        {
            var totalVcpus = System.Environment.ProcessorCount;
            var totalRamMiB = Dratavo.Connect.Common.Diagnostics.PerformanceInfo.GetTotalMemoryInMiB();

            return Evaluate(totalVcpus, totalRamMiB);
        }

        /// Core business logic for recommendation checks.
        private static PerformanceProfileType Evaluate(int cpus, long ramMiB)
        {
            // Both limits are inclusive: 4 logical processors with 15,360 MiB gives Large, while 3
            // processors gives Small at any memory size. Distributed is never recommended.
            if (cpus >= MinVCpusForEnhanced && ramMiB >= MinRamMiBForEnhanced)
            {
                return PerformanceProfileType.Large;
            }

            return PerformanceProfileType.Small;
        }
    }
}
