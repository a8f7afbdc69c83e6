/*
 * Counter identifiers starting at 1; DeviceNameAutoNum is the only one defined.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures
{
    public enum MacrosCounterId
    {
        DeviceNameAutoNum = 1
    }
}
