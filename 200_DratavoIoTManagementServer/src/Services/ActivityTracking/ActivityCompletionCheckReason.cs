/*
 * Reasons attached to an activity completion check: timer elapsed, activity completed, or fully
 * registered and already completed.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActivityTracking
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Its one in 40 days usage")]
    public enum ActivityCompletionCheckReason
    {
        AggregationTimerElapsed,
        ActivityCompleted,
        ActivityFullyRegisteredAndAlreadyCompleted,
    }
}
