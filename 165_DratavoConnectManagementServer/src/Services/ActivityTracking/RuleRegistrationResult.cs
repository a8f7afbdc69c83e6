/*
 * Pairs a registered rule run's activity context with its aggregated run id, as a mutable value
 * type.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

public struct RuleRegistrationResult
{
    public IActivityContext ActivityContext { get; set; }

    public int AggregatedRunId { get; set; }

    public RuleRegistrationResult(IActivityContext activityContext, int aggregatedRunId)
    {
        ActivityContext = activityContext;
        AggregatedRunId = aggregatedRunId;
    }
}
