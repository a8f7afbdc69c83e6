/*
 * Gathers string constants that name the settings, a list of names kept out of user configuration,
 * and a pair of constants for anonymized users. Every member is static or const, so the class
 * carries no instance data.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    public class ConnectSettings
    {
        /// <summary>
        /// Because these are const, their values are copied into each assembly that uses them at
        /// compile time, so a changed value reaches that assembly only after it is rebuilt.
        /// </summary>
        public const string MobiControlConfigName = "MobiControlConfig";
        public const string SnapConfigName = "SnapConfig";
        public const string MeasurementSystemConfigName = "MeasurementSystemConfig";
        public const string EmailServerConfigName = "EmailServerConfig";
        public const string RsaKeyContainerName = "RSAKeyContainerName";
        public const string TransactionTimeoutConfigName = "TransactionTimeoutConfig";
        public const string MetatransactionTimeoutConfigName = "MetatransactionTimeoutConfig";
        public const string ConnectionPingIntervalConfigName = "ConnectionPingIntervalConfig";
        public const string SMSConfigName = "SMSConfig";
        /// <summary>
        /// Values here do not always follow the constant names: this one and
        /// RegistryServiceConfigName end in ConfigName, and RsaKeyContainerName's value is spelled
        /// RSAKeyContainerName, so match on the value, not the constant's name.
        /// </summary>
        public const string LicenseNotificationConfigName = "LicenseNotificationConfigName";
        public const string DatabaseTruncationConfigName = "DatabaseTruncationConfig";
        public const string DatabaseReindexingConfigName = "DatabaseReindexingConfig";
        public const string RegistryServiceConfigName = "RegistryServiceConfigName";
        public const string PasswordSecurityConfigName = "PasswordSecurityConfig";
        public const string IdentitySettingsName = "IdentitySettings";
        public const string GlobalProxyConfigName = "GlobalProxyConfig";
        public const string XsightConfigName = "XsightConfig";
        public const string DefaultRoleConfigName = "DefaultRoleConfig";
        public const string UniqueGroupNamesConfigName = "UniqueGroupNamesConfig";
        public const string AutoLogoutConfigName = "AutoLogoutConfig";
        public const string DeviceLogsConfigName = "DeviceLogsConfig";
        public const string SlackConfigName = "SlackConfig";
        public const string AuditLogConfigName = "AuditLogConfig";
        public const string AccessControlPolicyConfigName = "AccessControlPolicyConfig";
        public const string ExternalPermissionCacheLifetimeConfigName = "ExternalPermissionCacheLifetimeConfig";
        public const string FileStoreFileRemovalConfigName = "FileStoreFileRemovalConfig";
        public const string RateLimitingConfigName = "RateLimitingConfig";

        /// <summary>
        /// readonly fixes only the array reference; its three elements can still be reassigned at
        /// run time by any code that reaches the array.
        /// </summary>
        public static readonly string[] NonUserConfigurableSettings =
        {
            RsaKeyContainerName,
            PasswordSecurityConfigName,
            DeviceLogsConfigName
        };

        public const string UserAnonymizeString = "anonymous";
        public const int UserAnonymizeId = 0;
    }
}
