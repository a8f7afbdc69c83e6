using Dratavo.Connect.Common.Encryption;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// Every setting row read at once; a setting that is missing or unreadable stays null.
/// </summary>
public class SettingsConfig
{
    /// <summary>
    /// None of these properties has an initializer, so each one stays null until it is assigned.
    /// </summary>
    public MobiControlConfig MobiControlConfig { get; set; }
    public LicenseNotificationConfig LicenseNotificationConfig { get; set; }
    public DatabaseTruncationConfig DatabaseTruncationConfig { get; set; }
    /// <summary>
    /// This property's name differs from its type name. Code that matches settings by property name
    /// has to use EmailServiceConfig.
    /// </summary>
    public EmailServerConfig EmailServiceConfig { get; set; }
    public SnapConfig SnapConfig { get; set; }
    public SMSConfig SmsConfig { get; set; }
    public RegistryServiceConfig RegistryServiceConfig { get; set; }
    public MeasurementSystemConfig MeasurementSystemConfig { get; set; }
    public TransactionTimeoutConfig TransactionTimeoutConfig { get; set; }
    public ConnectionPingIntervalConfig ConnectionPingIntervalConfig { get; set; }
    public PasswordSecurityConfig PasswordSecurityConfig { get; set; }
    public GlobalProxyConfig GlobalProxyConfig { get; set; }
    public GoogleCloudPubSubConfig GoogleCloudPubSubConfig { get; set; }
    public XsightConfig XsightConfig { get; set; }
    public DefaultRoleConfig DefaultRoleConfig { get; set; }
    public DeviceLogsConfig DeviceLogsConfig { get; set; }
    public SlackConfig SlackConfig { get; set; }
    public AuditLogConfig AuditLogConfig { get; set; }
    public AccessControlPolicyConfig AccessControlPolicyConfig { get; set; }
    public PrintServerConfig PrintServerConfig { get; set; }
    public PasswordHashingConfig PasswordHashingConfig { get; set; }
    public ExternalPermissionCacheLifetimeConfig ExternalPermissionCacheLifetimeConfig { get; set; }
}
