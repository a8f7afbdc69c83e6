/*
 * Where a device state property's value comes from: the device, synthetic, or dynamic.
 */
namespace Dratavo.IoT.ManagementServer.Cache
{
    public enum DeviceStatePropertySourceType
    {
        Device       = 0,
        Synthetic    = 1,
        Dynamic      = 2,
    }
}
