/*
 * Short-backed execution kinds: Unknown at zero and DeviceAction at one.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityExecutionTypes : short
    {
        Unknown = 0,
        DeviceAction
    }
}
