/*
 * Enumerates three API kinds: server, hub and device.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public enum ApiType
    {
        Server,
        Hub,
        Device
    }
}
