/*
 * Progress of a tracked item as short; IStateTracker passes it as a raw short, where InProgress is
 * 1 and Completed 2.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityTrackingProgressState : short
    {
        Unknown = 0,
        InProgress,
        Completed
    }
}
