/*
 * Outcome as short, numbered in order: Succeeded 1, Failed 2, Interrupted 3 and Skipped 4, with 0
 * meaning Unknown.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityTrackingResultState : short
    {
        Unknown = 0,
        Succeeded,
        Failed,
        Interrupted,
        Skipped
    }
}
