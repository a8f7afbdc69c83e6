/*
 * Reasons a completion check runs; zero is AggregationTimerElapsed.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

public enum ActivityCompletionCheckReason
{
    AggregationTimerElapsed,
    ActivityCompleted,
    ActivityFullyRegisteredAndAlreadyCompleted
}
