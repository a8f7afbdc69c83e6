/*
 * Accepts nullable tallies of failed, succeeded and skipped targets, all write-only.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public interface ICountersTracker
    {
        int? TargetsFailedCount { set; }
        int? TargetsSucceededCount { set; }
        int? TargetsSkippedCount { set; }
    }
}
