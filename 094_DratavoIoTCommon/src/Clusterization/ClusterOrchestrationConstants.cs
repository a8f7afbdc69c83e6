/*
 * Fixed port and timing values for cluster orchestration, where each name's suffix gives its unit:
 * milliseconds, seconds or minutes.
 */
namespace Dratavo.IoT.Common.Clusterization;

public static class ClusterOrchestrationConstants
{
	public const int ClusterOrchestrationDefaultServicePort = 4651;
	public const int ConnectTimeoutMSec = 10_000;
	public const int MessageResponseTimeoutMSec = 15_000;
	public const int DefaultLogicTickPeriodMSec = 60_000;
	public const int BossFightTickPeriodMSec = 5_000;
	public const int DelayForPreviousBossSec = 30;
	public const int DelayForPreferredPrioritySec = 30;
	/// <summary>
	/// 86,400 seconds is 24 hours.
	/// </summary>
	public const int InstanceInactivityIntervalSec = 86_400;
	public const int DefaultMaintenancePeriodMin = 10;
	public const int DefaultCertificateChangeMaintenanceSec = 120;
}
