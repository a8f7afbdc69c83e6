namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// DRATAVO Connect setting constants
/// </summary>
public class ConnectSettings
{
    /// <summary>
    /// Each string value is the key that a setting is saved and looked up under. Renaming a
    /// constant is harmless, but changing its string means a setting stored under the old string no
    /// longer matches. Several values break the naming pattern and must be kept exactly as they
    /// are. LicenseNotificationConfigName and RegistryServiceConfigName carry the "ConfigName"
    /// suffix inside the value, and RsaKeyContainerName is spelled "RSAKeyContainerName".
    /// PrintServerConfig has no "Name" suffix on the constant.
    /// </summary>
    public const string MobiControlConfigName = "MobiControlConfig";

    /// <summary>
    /// NonUserConfigurableSettings at the end of this class lists key values, so a new key that
    /// must stay hidden from the user interface has to be added there explicitly.
    /// UserAnonymizeString and UserAnonymizeId are not setting keys, even though they sit among
    /// them.
    /// </summary>
    public const string SnapConfigName = "SnapConfig";

    /// <summary>
    /// Measure system used on reports (imperial, metric)
    /// </summary>
    public const string MeasurementSystemConfigName = "MeasurementSystemConfig";

    /// <summary>
    /// Used to configure Email Server
    /// </summary>
    public const string EmailServerConfigName = "EmailServerConfig";

    /// <summary>
    /// Used to configure RSA Key container
    /// </summary>
    public const string RsaKeyContainerName = "RSAKeyContainerName";

    /// <summary>
    /// Used to configure Taskload transaction scheduler settings
    /// </summary>
    public const string TransactionTimeoutConfigName = "TransactionTimeoutConfig";

    /// <summary>
    /// Used to configure Taskload metatransaction scheduler settings
    /// </summary>
    public const string MetatransactionTimeoutConfigName = "MetatransactionTimeoutConfig";

    /// <summary>
    /// Used to configure Connect Service Info connection ping interval
    /// </summary>
    public const string ConnectionPingIntervalConfigName = "ConnectionPingIntervalConfig";

    /// <summary>
    /// Used to configure SMS Gateway
    /// </summary>
    public const string SMSConfigName = "SMSConfig";

    /// <summary>
    /// Used to configure license notification settings
    /// </summary>
    public const string LicenseNotificationConfigName = "LicenseNotificationConfigName";

    /// <summary>
    /// Used to configure database truncation settings
    /// </summary>
    public const string DatabaseTruncationConfigName = "DatabaseTruncationConfig";

    /// <summary>
    /// Used to configure database re-indexing settings
    /// </summary>
    public const string DatabaseReindexingConfigName = "DatabaseReindexingConfig";

    /// <summary>
    /// Used to configure registry service
    /// </summary>
    public const string RegistryServiceConfigName = "RegistryServiceConfigName";

    /// <summary>
    /// Used to configure password security settings
    /// </summary>
    public const string PasswordSecurityConfigName = "PasswordSecurityConfig";

    /// <summary>
    /// Used to configure identity settings
    /// </summary>
    public const string IdentitySettingsName = "IdentitySettings";

    /// <summary>
    /// Used to configure system global proxy
    /// </summary>
    public const string GlobalProxyConfigName = "GlobalProxyConfig";

    /// <summary>
    /// Used to configure Google Cloud Pub/Sub
    /// </summary>
    public const string GoogleCloudPubSubConfigName = "GoogleCloudPubSubConfig";

    /// <summary>
    /// Xsight top device statistics
    /// </summary>
    public const string XsightConfigName = "XsightConfig";

    /// <summary>
    /// Default Role assigned to a new user. 
    /// </summary>
    public const string DefaultRoleConfigName = "DefaultRoleConfig";

    /// <summary>
    /// Is Group names are Accross system or per parent group.
    /// </summary>
    public const string UniqueGroupNamesConfigName = "UniqueGroupNamesConfig";

    /// <summary>
    /// Whether or not the user should be logged out due to inactivity
    /// </summary>
    public const string AutoLogoutConfigName = "AutoLogoutConfig";

    /// <summary>
    /// Whether or not device log interval or max file size should be used
    /// </summary>
    public const string DeviceLogsConfigName = "DeviceLogsConfig";

    /// <summary>
    /// Connect slack configuration token
    /// </summary>
    public const string SlackConfigName = "SlackConfig";

    /// <summary>
    /// Audit log privacy configuration.
    /// </summary>
    public const string AuditLogConfigName = "AuditLogConfig";

    /// <summary>
    /// Enable failed login lockout
    /// </summary>
    public const string AccessControlPolicyConfigName = "AccessControlPolicyConfig";

    /// <summary>
    /// Configuration for login service external permission cache
    /// </summary>
    public const string ExternalPermissionCacheLifetimeConfigName = "ExternalPermissionCacheLifetimeConfig";

    /// <summary>
    /// File Store file removing configuration for cloud and other possible file storage.
    /// </summary>
    public const string FileStoreFileRemovalConfigName = "FileStoreFileRemovalConfig";

    /// <summary>
    /// Don't change this value as it is used to restore old audit logs in Prostor.
    /// </summary>
    public const string UserAnonymizeString = "anonymous";

    /// <summary>
    /// Don't change this value as it is used to restore old audit logs in Prostor.
    /// </summary>
    public const int UserAnonymizeId = 0;

    /// <summary>
    /// Rate limiting settings
    /// </summary>
    public const string RateLimitingConfigName = "RateLimitingConfig";

    /// <summary>
    /// Print settings
    /// </summary>
    public const string PrintServerConfig = "PrintServerConfig";

    /// <summary>
    /// Password hashing configuration
    /// </summary>
    public const string PasswordHashingConfigName = "PasswordHashingConfig";

    /// <summary>
    /// Setting keys that are not configurable through user interface. Probably because of there
    /// are highly sensitive.
    /// </summary>
    public static readonly string[] NonUserConfigurableSettings =
    {
        RsaKeyContainerName,
        PasswordSecurityConfigName,
        DeviceLogsConfigName,
        PasswordHashingConfigName
    };
}
