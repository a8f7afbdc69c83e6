/*
 * A callback through which rate limiter helpers report each partition key they compute.
 */
namespace Dratavo.Connect.Common.ApiRateLimit;
public interface IDelayedPartitionInfoReporter
{
	void ReportPartitionDetected(string partitionId);
}
