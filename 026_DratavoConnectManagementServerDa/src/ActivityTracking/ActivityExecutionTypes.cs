/*
 * Execution kinds as short values; DeviceAction is implicitly 1, and Unknown is the zero default.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityExecutionTypes : short
    {
        Unknown = 0,
        DeviceAction,
    }
}
