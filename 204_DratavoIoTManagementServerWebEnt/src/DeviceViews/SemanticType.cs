/*
 * Meaning of a device view value, such as FQDN, IPv4 or serial number.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.DeviceViews
{
    public enum SemanticType
    {
        Default,
        FQDN,
        IPv4,
        IPv6,
        macaddress,
        serialnumber,
        modelId,
        manufacturer,
        firmwareVersion
    }
}
