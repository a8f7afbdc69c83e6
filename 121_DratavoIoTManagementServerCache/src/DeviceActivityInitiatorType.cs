/*
 * Kinds of initiator for a device activity, each stored in one byte.
 */
namespace Dratavo.IoT.ManagementServer.Cache
{
    public enum DeviceActivityInitiatorType : byte
    {
        Rule = 1,
        GroupMapping = 2,
    }
}
