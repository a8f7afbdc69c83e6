/*
 * Short-backed progress of a tracked activity: Unknown at zero, InProgress at one, Completed at
 * two.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityTrackingProgressState : short
    {
        Unknown = 0,
        InProgress,
        Completed,
    }
}
