/*
 * Holds the fixed values the rest of the program shares: a key size, the names settings rows are
 * stored under, action and client names, login and logout paths, a response header name, the
 * administrator user name and the names of the database encryption keys. Nothing here keeps state
 * or runs code.
 */
namespace Dratavo.Connect.Common;

/// <summary>
/// Defines the constant values.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Key sizes in bytes.
    /// </summary>
    public static class Sizes
    {
        /// <summary>
        /// 256 bits divided by 8 bits per byte gives 32, the byte length an AES-256 key must have.
        /// </summary>
        public const int AES256 = 32;
    }

    /// <summary>
    /// The names under which the settings are stored (the Name column of the settings table).
    /// </summary>
    public static class SettingsNames
    {
        public const string AccessControlPolicyConfig = "AccessControlPolicyConfig";
        public const string AuditLogConfig = "AuditLogConfig";
        public const string AutoLogoutConfig = "AutoLogoutConfig";
        public const string ConnectionPingIntervalConfig = "ConnectionPingIntervalConfig";
        public const string DatabaseReindexingConfig = "DatabaseReindexingConfig";
        public const string DatabaseTruncationConfig = "DatabaseTruncationConfig";
        public const string DefaultRoleConfig = "DefaultRoleConfig";
        public const string EmailServerConfig = "EmailServerConfig";
        public const string ExternalPermissionCacheLifetimeConfig = "ExternalPermissionCacheLifetimeConfig";
        public const string FileStoreFileRemovalConfig = "FileStoreFileRemovalConfig";
        public const string GlobalProxyConfig = "GlobalProxyConfig";
        public const string GoogleCloudPubSubConfig = "GoogleCloudPubSubConfig";
        /// <summary>
        /// Unlike most neighbours, the stored string itself ends in Name, as
        /// RegistryServiceConfigName below does, so it is not simply the setting name.
        /// </summary>
        public const string LicenseNotificationConfigName = "LicenseNotificationConfigName";
        public const string MeasurementSystemConfig = "MeasurementSystemConfig";
        public const string MetatransactionTimeoutConfig = "MetatransactionTimeoutConfig";
        public const string MobiControlConfig = "MobiControlConfig";
        public const string PasswordSecurityConfig = "PasswordSecurityConfig";
        public const string PrintServerConfig = "PrintServerConfig";
        public const string RegistryServiceConfigName = "RegistryServiceConfigName";
        /// <summary>
        /// The stored string spells RSA in capitals while the identifier does not, and the string
        /// is what is written to and matched against the Name column.
        /// </summary>
        public const string RsaKeyContainerName = "RSAKeyContainerName";
        public const string SMSConfig = "SMSConfig";
        public const string SlackConfig = "SlackConfig";
        public const string SnapConfig = "SnapConfig";
        public const string TransactionTimeoutConfig = "TransactionTimeoutConfig";
        public const string UniqueGroupNamesConfig = "UniqueGroupNamesConfig";
        public const string XsightConfig = "XsightConfig";
    }

    public const string PlaceholderActionId = "none#none";

    public const string UnavailableActionName = "Unavailable";

    public const string FrontEndApiClientName = "Front End";

    public const string InstallerApiClientName = "from installer";

    public const string LogLevelDbConfigName = "LogLevel";

    /// <summary>
    /// Everything after the # is a URL fragment that browsers keep on the client and do not send to
    /// the server, unlike ConnectLoginEndpoint below, which has no fragment.
    /// </summary>
    public const string ConnectLocalLoginEnpoint = "/Connect/#/login";

    public const string ConnectLocalLogoutEndpoint = "/Connect/#/logout";

    public const string CommonPermissionChangeForcedLogoutExplanation = "common_permission_change_forced_logout_explanation";

    public const string CommonManuallyForcedLogoutExplanation = "common_manually_forced_logout_explanation";

    public const string ConnectLoginEndpoint = "/Connect/login";

    public const string DataCollectionActionSuffix = "&datacollection()";
    
    /// <summary>
    /// HTTP header names match without regard to case, so this lowercase name also matches
    /// Total-Count.
    /// </summary>
    public const string TotalCountHeaderName = "total-count";

    public const string AdministratorUsername = "Administrator";

    #region Db

    /// <summary>
    /// Each of the four key names in this region is a distinct string, so none can be confused with
    /// another when looked up by name.
    /// </summary>
    public const string DatabaseFileStoreKeyEncryptionKeyName = "FS_KEK";

    public const string DatabaseFileStoreDataEncryptionKeyName = "FS_DEK";

    public const string DatabaseDataEncryptionKeyName = "MS_DEK";

    public const string DatabaseInstallerDataEncryptionKeyName = "I_DEK";

    #endregion
}
