/*
 * Ids of macro counters; DeviceNameAutoNum is 1, so 0 names no counter.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures
{
    public enum MacrosCounterId
    {
        DeviceNameAutoNum = 1
    }
}
