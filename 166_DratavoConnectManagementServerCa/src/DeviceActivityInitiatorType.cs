/*
 * Byte-backed codes naming a rule or group mapping as activity initiator.
 */
namespace Dratavo.Connect.ManagementServer.Cache
{
    public enum DeviceActivityInitiatorType : byte
    {
        Rule = 1,
        GroupMapping = 2,
    }
}
