/*
 * Short-backed target kinds that keep a Device apart from an UnknownDevice, both numbered after
 * Unknown.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityTargetTypes : short
    {
        Unknown = 0,
        Device,
        UnknownDevice
    }
}
