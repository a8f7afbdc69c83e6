/*
 * Receives target outcome counts as nullable ints; each property is write-only.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public interface ICountersTracker
    {
        int? TargetsFailedCount { set; }
        int? TargetsSucceededCount { set; }
        int? TargetsSkippedCount { set; }
    }
}
