/*
 * Marks a device state property as device-reported or synthetic.
 */
namespace Dratavo.Connect.ManagementServer.Cache
{
    internal enum DeviceStatePropertySourceType
    {
        Device,
        Synthetic
    }
}
