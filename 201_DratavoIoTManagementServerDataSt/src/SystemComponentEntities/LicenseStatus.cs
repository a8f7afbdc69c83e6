/*
 * License state: Valid at zero, then Blocked and Expired.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum LicenseStatus
    {
        Valid = 0,
        Blocked,
        Expired
    }
}
