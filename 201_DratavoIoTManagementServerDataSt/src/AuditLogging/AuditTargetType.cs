/*
 * Int-backed kinds of object an audit entry can refer to, numbered 1 to 28 with 0 as the Unknown
 * sentinel. Every member carries an explicit value, so keeping the order means keeping each name
 * bound to its number. Separate certificate kinds such as Cert at 6 and ConnectCert at 17 are
 * distinct targets with distinct numbers.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.AuditLogging
{
    public enum AuditTargetType : int
    {
        Unknown                 = 0, // sentinel value

        // Backward compatibility: Do not change this order
        Device                  = 1,
        Group                   = 2,
        DeviceNote              = 3,
        GroupNote               = 4,
        Rule                    = 5,
        Cert                    = 6,
        CertTemplate            = 7,
        CaCertTemplate          = 8,
        SecurityRole            = 9,
        IdentitySettings        = 10,
        Canvas                  = 11,
        GroupMapping            = 12,
        DeviceType              = 13,
        StoredProperty          = 14,
        ProtocolAdapter         = 15,
        ProtocolInstance        = 16,
        ConnectCert             = 17,
        NetworkInventoryReport  = 18,
        NetworkInventoryDevice  = 19,
        User                    = 20,
        UserGroup               = 21,
        Configuration           = 22,
        ApiClient               = 23,
        Report                  = 24,
        ReportSchedule          = 25,
        LdapConnection          = 26,
        SavedSearch             = 27,
        /// <summary>
        /// The trailing comma lets a new member, which would take 29, be appended without touching
        /// this line.
        /// </summary>
        FirmwareMetadata        = 28,
    }
}
