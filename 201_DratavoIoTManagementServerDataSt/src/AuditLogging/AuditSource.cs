/*
 * Int-backed product areas an audit entry can come from, each pinned to an explicit number from 1
 * to 16, with 0 reserved as Unknown. Because every value is explicit, moving names around does not
 * change their numbers.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.AuditLogging
{
    public enum AuditSource : int
    {
        Unknown                 = 0, // sentinel value

        Devices                 = 1,
        Rules                   = 2,
        Reports                 = 3,
        Configurations          = 4,
        NewDevices              = 5,
        SystemMessages          = 6,
        FileStore               = 7,
        UsersPermissions        = 8,
        GlobalSettings          = 9,
        VisualBoard             = 10,
        NetworkInventory        = 11,
        Administration          = 12,
        Security                = 13,
        Dashboard               = 14,
        SavedSearches           = 15,
        /// <summary>
        /// Highest value in use; a new source appended after it would take 17.
        /// </summary>
        Firmware                = 16
    }
}
