/*
 * Declares reading and writing of the server's stored settings, grouped by area such as email,
 * SMS, logging, syslog, timeouts, passwords, proxies and retention. Most getters and setters take
 * an ApplicationDbContext, so the caller supplies the database context, but GetDatabaseConfig and
 * SetSyslogConfigAsync take none. Init hands in the health check service after construction.
 * Several areas pair a setter with a Test method that takes the same view type, and an event
 * carrying an int is exposed for the external permission cache lifetime.
 */
using Dratavo.IoT.Common.Settings;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;

namespace Dratavo.IoT.ManagementServer.Services;

public interface ISettingsService
{
    void Init(IHealthCheckService healthCheckService);

    EmailServerConfigView GetEmailServerConfig(ApplicationDbContext context);
    SMSConfigView GetSMSConfig(ApplicationDbContext context);
    string GetRsaKeyContainerName(ApplicationDbContext context);
    Task<LoggingConfigView> GetLoggingConfigAsync(ApplicationDbContext context);
    Task<SyslogConfigView> GetSyslogConfigAsync(ApplicationDbContext context);

    MeasurementSystemConfigView GetMeasurementSystemConfig(ApplicationDbContext context);

    TransactionTimeoutConfigView GetTransactionTimeoutConfig(ApplicationDbContext context);
    /// <summary>
    /// Transaction and metatransaction timeouts share the TransactionTimeoutConfigView type, so a
    /// view built for one fits the other's getter and setter.
    /// </summary>
    TransactionTimeoutConfigView GetMetatransactionTimeoutConfig(ApplicationDbContext context);

    ConnectionPingIntervalConfigView GetConnectionPingIntervalConfig(ApplicationDbContext context);
    /// <summary>
    /// Asynchronous, unlike most getters here; its matching setter is SetFeLoginTimeoutConfigAsync.
    /// </summary>
    Task<FeLoginTimeoutConfigView> GetFeLoginTimeoutConfig(ApplicationDbContext context);

    PasswordSecurityConfigView GetPasswordSecurityConfig(ApplicationDbContext context);

    DefaultRoleConfigView GetDefaultRoleConfigView(ApplicationDbContext context);
    UniqueGroupNamesConfigView GetUniqueGroupNamesConfigView(ApplicationDbContext context);

    void SetEmailServerConfig(ApplicationDbContext context, EmailServerConfigView emailServerConfigView);
    void SetSMSConfig(ApplicationDbContext context, SMSConfigView smsConfigView);

    void SetMeasurementSystemConfig(ApplicationDbContext context, MeasurementSystemConfigView measurementSystemConfig);
    /// <summary>
    /// Returns ValueTask, while the neighbouring setters are void.
    /// </summary>
    ValueTask SetDefaultRoleConfigView(ApplicationDbContext context, DefaultRoleConfigView defaultRoleConfigView);
    void SetUniqueGroupNamesConfigView(ApplicationDbContext context, UniqueGroupNamesConfigView defaultRoleConfigView);

    /// <summary>
    /// Xsight, MobiControl, Snap, Slack, audit log and registry service settings have setters in
    /// this contract but no matching getters.
    /// </summary>
    void SetXsightConfig(ApplicationDbContext context, XsightConfigView xsightConfig);
    void SetLoggingConfig(ApplicationDbContext context, LoggingConfigView loggingConfig);
    /// <summary>
    /// Takes no context, unlike the syslog getter and the syslog test.
    /// </summary>
    Task SetSyslogConfigAsync(SyslogConfigView syslogConfig);
    Task TestSyslogConnectionAsync(ApplicationDbContext context, SyslogConfigView syslogConfigView);
    void SetMobiControlConfig(ApplicationDbContext context, MobiControlConfigView mobiControlConfig);
    void SetSnapConfig(ApplicationDbContext context, SnapConfigView snapConfig);
    void SetTransactionTimeoutConfig(ApplicationDbContext context, TransactionTimeoutConfigView transactionTimeoutConfigView);
    void SetMetatransactionTimeoutConfig(ApplicationDbContext context, TransactionTimeoutConfigView transactionTimeoutConfigView);
    void SetConnectionPingIntervalConfig(ApplicationDbContext context, ConnectionPingIntervalConfigView connectionPingIntervalConfigView);
    Task SetFeLoginTimeoutConfigAsync(ApplicationDbContext context, FeLoginTimeoutConfigView feLoginTimeoutConfigView);
    
    Task<DatabaseTruncationConfigView> GetDatabaseTruncationConfigAsync(ApplicationDbContext context);
    Task<DatabaseReindexingConfig> GetDatabaseReindexingConfigAsync(ApplicationDbContext context);

    /// <summary>
    /// skipSystemLogs is false when omitted; the method returns Task even though its name has no
    /// Async suffix.
    /// </summary>
    Task SetDatabaseTruncationConfig(ApplicationDbContext context, DatabaseTruncationConfigView config, bool skipSystemLogs = false);

    DatabaseConfigView GetDatabaseConfig();
    void SetRegistryServiceConfig(ApplicationDbContext context, RegistryServiceConfigView config);
    /// <summary>
    /// certFileDeleted is passed alongside the view, while removing the certificate itself is the
    /// separate synchronous DeleteRegistryServiceCertificate call.
    /// </summary>
    Task TestRegistryServiceConfig(ApplicationDbContext context, RegistryServiceConfigView configView, bool certFileDeleted);
    void DeleteRegistryServiceCertificate(ApplicationDbContext context);

    Task<SettingsConfigView> GetAllSettingsConfigAsync(ApplicationDbContext context);

    LicenseNotificationConfigView GetLicenseNotificationConfig(ApplicationDbContext context);
    void SetLicenseNotificationConfig(ApplicationDbContext context, LicenseNotificationConfigView licenseNotificationConfigView);
    GlobalProxyConfigView GetGlobalProxyConfig(ApplicationDbContext context);
    void SetGlobalProxyConfig(ApplicationDbContext context, GlobalProxyConfigView globalProxyConfigView);
    Task TestGlobalProxyConfig(ApplicationDbContext context, GlobalProxyConfigView globalProxyConfigView);

    void SetSlackConfig(ApplicationDbContext context, SlackConfigView slackConfigView);
    Task TestSlackConfigAsync(ApplicationDbContext context, TestSlackConfigView testSlackConfigView);

    void SetAuditLogConfig(ApplicationDbContext context, AuditLogConfigView auditLogConfigView);
    
    void SetAccessControlPolicyConfig(ApplicationDbContext context, AccessControlPolicyConfigView accessControlPolicyConfigView);
    AccessControlPolicyConfigView GetAccessControlPolicyConfig(ApplicationDbContext context);

    /// <summary>
    /// Takes a License instead of a view, so license notification settings can be set from license
    /// data as well as through SetLicenseNotificationConfig.
    /// </summary>
    void UpdateLicenseNotificationConfig(ApplicationDbContext databaseContext, License license);

    ExternalPermissionCacheLifetimeConfigView GetExternalPermissionCacheLifetimeConfig(ApplicationDbContext context);
    void SetExternalPermissionCacheLifetimeConfig(ApplicationDbContext context, ExternalPermissionCacheLifetimeConfigView externalPermissionCacheLifetimeConfigView);
    /// <summary>
    /// Subscribers receive the new value as an int event argument.
    /// </summary>
    event EventHandler<int> OnExternalPermissionCacheLifetimeUpdated;

    FileStoreFileRemovalConfigView GetFileStoreFileRemovalConfig(ApplicationDbContext context);
    void SetFileStoreFileRemovalConfig(ApplicationDbContext context, FileStoreFileRemovalConfigView configView);
}
