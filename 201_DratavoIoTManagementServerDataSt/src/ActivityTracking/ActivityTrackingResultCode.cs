/*
 * Short-backed result codes, where LoopDetected takes one after the Unknown sentinel.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityTrackingResultCode : short
    {
        Unknown = 0,
        LoopDetected
    }
}
