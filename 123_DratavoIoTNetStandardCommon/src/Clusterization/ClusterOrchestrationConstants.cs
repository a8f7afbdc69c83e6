namespace Dratavo.IoT.NetStandardCommon.Clusterization
{
    public static class ClusterOrchestrationConstants
    {
        public const int ClusterOrchestrationDefaultServicePort = 4651;   // An out of the box default, when the user doesn't specify a specific port.
        public const int ConnectTimeoutMSec = 10000;                      // Tcp connection timeout
        public const int MessageResponseTimeoutMSec = 15000;              // Tcp communication timeout
        public const int DefaultLogicTickPeriodMSec = 1000 * 60;          // Default clustering boss logic recheck of current state.
        public const int BossFightTickPeriodMSec = 5000;                  // Clustering boss logic recheck during boss warfare.
        /// <summary>
        /// 60000 ms / 1000 / 2 gives 30 seconds, half a default tick.
        /// </summary>
        public const int DelayForPreviousBossSec = DefaultLogicTickPeriodMSec / 1000 / 2;  // Grace time for senior node to assume bossship.
        /// <summary>
        /// Also 30 seconds, tied to the default tick period.
        /// </summary>
        public const int DelayForPreferredPrioritySec = DefaultLogicTickPeriodMSec / 1000 / 2;    // Grace time for a node that configured to be the
                                                                                                  // Boss (via config) to challenge for bossship.
        public const int InstanceInactivityIntervalSec = 1 * 60 * 60 * 24;  // max theoretically acceptable clock drift over a week. Use config to update or delete instance.
        public const int DefaultMaintenancePeriodMin = 10;
        public const int DefaultCertificateChangeMaintenanceSec = 120;
    }
}
