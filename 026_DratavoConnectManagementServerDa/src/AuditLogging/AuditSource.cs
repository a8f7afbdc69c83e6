/*
 * Sections an audit entry is recorded under, numbered implicitly from 0: Devices is 1 and
 * Firmware, the last, is 16.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.AuditLogging
{
    public enum AuditSource
    {
        Unknown = 0,
        Devices,
        Rules,
        Reports,
        Configurations,
        NewDevices,
        SystemMessages,
        FileStore,
        UsersPermissions,
        GlobalSettings,
        VisualBoard,
        NetworkInventory,
        Administration,
        Security,
        Dashboard,
        SavedSearches,
        Firmware
    }
}
