/*
 * Kinds of object an audit entry points at, numbered implicitly from 0: Device is 1, User 20 and
 * FirmwareMetadata 28. Since no value is explicit, inserting a name anywhere but the end shifts
 * every later value.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.AuditLogging
{
    public enum AuditTargetType
    {
        Unknown = 0,
        Device,
        Group,
        DeviceNote,
        GroupNote,
        Rule,
        Cert,
        CertTemplate,
        CaCertTemplate,
        SecurityRole,
        IdentitySettings,
        Canvas,
        GroupMapping,
        DeviceType,
        StoredProperty,
        ProtocolAdapter,
        ProtocolInstance,
        ConnectCert,
        NetworkInventoryReport,
        NetworkInventoryDevice,
        User,
        UserGroup,
        Configuration,
        ApiClient,
        Report,
        ReportSchedule,
        LdapConnection,
        SavedSearch,
        FirmwareMetadata
    }
}
