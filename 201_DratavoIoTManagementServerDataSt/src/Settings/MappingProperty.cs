/*
 * Property choice for mapping: FQDN is 1, IPAddress is 2 and None is 3.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    public enum MappingProperty
    {
        FQDN = 1,
        IPAddress,
        None
    }
}
