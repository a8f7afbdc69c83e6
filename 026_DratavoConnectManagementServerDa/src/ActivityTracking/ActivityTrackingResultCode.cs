/*
 * Extra result code as short; IStateTracker and the state table carry it as a short column, where
 * LoopDetected is stored as 1.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityTrackingResultCode : short
    {
        Unknown = 0,
        LoopDetected = 1
    }
}
