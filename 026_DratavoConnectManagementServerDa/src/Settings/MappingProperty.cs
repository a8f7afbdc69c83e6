/*
 * Mapping criteria numbered from 1; None is 3, not 0, so the default value 0 names no member.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Settings
{
    public enum MappingProperty
    {
        FQDN = 1,
        IPAddress = 2,
        None = 3,
        IpRange = 4,
        DeviceGroup = 5,
        DeviceOwnership = 6,
        Enrollment = 7,
        GroupMemberShip = 8,
        ManagedDevice = 9,
    }
}
