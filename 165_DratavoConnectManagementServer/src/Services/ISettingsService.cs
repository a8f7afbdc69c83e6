/*
 * Declares how the server's configuration sections are read, saved and tested. Each section is
 * passed around as a view object. Every method except Init, GetDatabaseConfig and
 * SetSyslogConfigAsync takes an ApplicationDbContext from the caller, so the caller chooses the
 * context that each read and write uses. The health check service is handed in once through Init.
 * A single event lets other components react when the external permission cache lifetime is saved.
 * ISecurityService receives an ISettingsService through its own Init.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.StaticFiles;

using Dratavo.Connect.Common.Settings;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;

namespace Dratavo.Connect.ManagementServer.Services;

public interface ISettingsService
{
    /// <summary>
    /// Passes in the health check service once instead of with each call; no other member of this
    /// interface accepts it.
    /// </summary>
    void Init(IHealthCheckService healthCheckService);

    #region Get Configs

    EmailServerConfigView GetEmailServerConfig(ApplicationDbContext context);
    SMSConfigView GetSMSConfig(ApplicationDbContext context);
    /// <summary>
    /// Returns a bare string holding the container name, not a view object like the neighbouring
    /// getters.
    /// </summary>
    string GetRsaKeyContainerName(ApplicationDbContext context);
    /// <summary>
    /// The logging and syslog getters are asynchronous, unlike the email and SMS getters above, so
    /// callers must await them to get the view.
    /// </summary>
    Task<LoggingConfigView> GetLoggingConfigAsync(ApplicationDbContext context);

    Task<SyslogConfigView> GetSyslogConfigAsync(ApplicationDbContext context);

    MeasurementSystemConfigView GetMeasurementSystemConfig(ApplicationDbContext context);
    /// <summary>
    /// Transaction and metatransaction timeouts share the TransactionTimeoutConfigView type for
    /// both get and set, so the method chosen, not the view, decides which setting is meant.
    /// </summary>
    TransactionTimeoutConfigView GetTransactionTimeoutConfig(ApplicationDbContext context);
    TransactionTimeoutConfigView GetMetatransactionTimeoutConfig(ApplicationDbContext context);
    ConnectionPingIntervalConfigView GetConnectionPingIntervalConfig(ApplicationDbContext context);
    /// <summary>
    /// Asynchronous, unlike the other timeout getters; the matching setter is
    /// SetFeLoginTimeoutConfigAsync.
    /// </summary>
    Task<FeLoginTimeoutConfigView> GetFeLoginTimeoutConfig(ApplicationDbContext context);

    PasswordSecurityConfigView GetPasswordSecurityConfig(ApplicationDbContext context);
    
    DefaultRoleConfigView GetDefaultRoleConfigView(ApplicationDbContext context);

    UniqueGroupNamesConfigView GetUniqueGroupNamesConfigView(ApplicationDbContext context);

    #endregion

    #region Set Configs

    /// <summary>
    /// Synchronous setters like this one return void, so a failure can reach the caller only as an
    /// exception.
    /// </summary>
    void SetEmailServerConfig(ApplicationDbContext context, EmailServerConfigView emailServerConfigView);
    void SetSMSConfig(ApplicationDbContext context, SMSConfigView smsConfigView);
    void SetMeasurementSystemConfig(ApplicationDbContext context, MeasurementSystemConfigView measurementSystemConfig);
    /// <summary>
    /// Returns a ValueTask rather than void, so the caller must await it to see completion or an
    /// error.
    /// </summary>
    ValueTask SetDefaultRoleConfigView(ApplicationDbContext context, DefaultRoleConfigView defaultRoleConfigView);
    void SetUniqueGroupNamesConfigView(ApplicationDbContext context, UniqueGroupNamesConfigView defaultRoleConfigView);
    Task SetGoogleCloudPubSubConfigAsync(ApplicationDbContext context, GoogleCloudPubSubConfigView googleCloudPubSubConfigView);
    /// <summary>
    /// Takes the same view type as SetGoogleCloudPubSubConfigAsync, so one candidate object can be
    /// tested first and then saved.
    /// </summary>
    Task TestGoogleCloudPubSubCredentialsWithoutSavingAsync(ApplicationDbContext context, GoogleCloudPubSubConfigView googleCloudPubSubConfigView);
    void SetXsightConfig(ApplicationDbContext context, XsightConfigView xsightConfig);
    void SetLoggingConfig(ApplicationDbContext context, LoggingConfigView loggingConfig);
    /// <summary>
    /// Takes only the view and no database context, unlike the other setters here.
    /// </summary>
    Task SetSyslogConfigAsync(SyslogConfigView syslogConfig);
    /// <summary>
    /// Shares SyslogConfigView with SetSyslogConfigAsync, but this test also takes a context.
    /// </summary>
    Task TestSyslogConnectionAsync(ApplicationDbContext context, SyslogConfigView syslogConfigView);
    void SetMobiControlConfig(ApplicationDbContext context, MobiControlConfigView mobiControlConfig);
    void SetSnapConfig(ApplicationDbContext context, SnapConfigView snapConfig);
    void SetTransactionTimeoutConfig(ApplicationDbContext context, TransactionTimeoutConfigView transactionTimeoutConfigView);
    void SetMetatransactionTimeoutConfig(ApplicationDbContext context, TransactionTimeoutConfigView transactionTimeoutConfigView);
    void SetConnectionPingIntervalConfig(ApplicationDbContext context, ConnectionPingIntervalConfigView connectionPingIntervalConfigView);
    Task SetFeLoginTimeoutConfigAsync(ApplicationDbContext context, FeLoginTimeoutConfigView feLoginTimeoutConfigView);

    /// <summary>
    /// Truncation settings come back as a view, while the reindexing getter below returns a
    /// DatabaseReindexingConfig itself.
    /// </summary>
    Task<DatabaseTruncationConfigView> GetDatabaseTruncationConfigAsync(ApplicationDbContext context);

    /// <summary>
    /// Retrieves the <see cref="DatabaseReindexingConfig"/> persisted in the database.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <returns>the <see cref="DatabaseReindexingConfig"/> persisted.</returns>
    Task<DatabaseReindexingConfig> GetDatabaseReindexingConfigAsync(ApplicationDbContext context);
    /// <summary>
    /// skipSystemLogs defaults to false, so a caller that omits it passes false.
    /// </summary>
    Task SetDatabaseTruncationConfig(ApplicationDbContext context, DatabaseTruncationConfigView config, bool skipSystemLogs = false);
    /// <summary>
    /// Takes no context, so its result cannot come from a context chosen by the caller.
    /// </summary>
    DatabaseConfigView GetDatabaseConfig();

    #endregion Set Configs

    #region Registry Service Config

    void SetRegistryServiceConfig(ApplicationDbContext context, RegistryServiceConfigView config);

    /// <summary>
    /// Test the registry service configuration
    /// </summary>
    Task TestRegistryServiceConfig(ApplicationDbContext context, RegistryServiceConfigView configView, bool certFileDeleted);

    /// <summary>
    /// Takes only a context; no argument identifies which certificate is meant.
    /// </summary>
    void DeleteRegistryServiceCertificate(ApplicationDbContext context);

    #endregion

    #region Get Settings Config

    /// <summary>
    /// Gathers the settings into one SettingsConfigView in a single asynchronous call.
    /// </summary>
    Task<SettingsConfigView> GetAllSettingsConfigAsync(ApplicationDbContext context);

    #endregion
    
    #region License & License Notification Settings
    LicenseNotificationConfigView GetLicenseNotificationConfig(ApplicationDbContext context);
    void SetLicenseNotificationConfig(ApplicationDbContext context, LicenseNotificationConfigView licenseNotificationConfigView);

    #endregion
    
    #region Global Proxy Settings

    GlobalProxyConfigView GetGlobalProxyConfig(ApplicationDbContext context);
    void SetGlobalProxyConfig(ApplicationDbContext context, GlobalProxyConfigView globalProxyConfigView);
    /// <summary>
    /// Takes the same view type as SetGlobalProxyConfig, so a proxy configuration can be tested
    /// before or without calling the setter.
    /// </summary>
    Task TestGlobalProxyConfig(ApplicationDbContext context, GlobalProxyConfigView globalProxyConfigView);

    #endregion

    #region Slack Settings
    void SetSlackConfig(ApplicationDbContext context, SlackConfigView slackConfigView);
    /// <summary>
    /// Uses its own TestSlackConfigView type rather than the SlackConfigView that SetSlackConfig
    /// takes.
    /// </summary>
    Task TestSlackConfigAsync(ApplicationDbContext context, TestSlackConfigView testSlackConfigView);

    #endregion
    
    #region Audit Log Settings
    
    void SetAuditLogConfig(ApplicationDbContext context, AuditLogConfigView auditLogConfigView);

    #endregion

    #region Access Control Policy

    void SetAccessControlPolicyConfig(ApplicationDbContext context, AccessControlPolicyConfigView accessControlPolicyConfigView);
    /// <summary>
    /// Getter and setter exchange the same AccessControlPolicyConfigView type.
    /// </summary>
    AccessControlPolicyConfigView GetAccessControlPolicyConfig(ApplicationDbContext context);

    #endregion

    /// <summary>
    /// Used to update license notification configuration automatically if license is updated.
    /// Will only be triggered for upload and auto upload license.
    /// </summary>
    void UpdateLicenseNotificationConfig(ApplicationDbContext databaseContext, License license);

    #region External Permission Cache Lifetime

    /// <summary>
    /// Retrieves the <see cref="ExternalPermissionCacheLifetimeConfigView"/> persisted in the DB.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <returns>the <see cref="ExternalPermissionCacheLifetimeConfigView"/> persisted.</returns>
    ExternalPermissionCacheLifetimeConfigView GetExternalPermissionCacheLifetimeConfig(ApplicationDbContext context);

    /// <summary>
    /// Sets token refresh interval configuration.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="externalPermissionCacheLifetimeConfigView">Object with IDP Lifetime in seconds.</param>
    void SetExternalPermissionCacheLifetimeConfig(ApplicationDbContext context, ExternalPermissionCacheLifetimeConfigView externalPermissionCacheLifetimeConfigView);

    /// <summary>
    /// Event fired in case <see cref="SetExternalPermissionCacheLifetimeConfig"/> method was successfully invoked
    /// along with new IDP lifetime value.
    /// </summary>
    event EventHandler<int> OnExternalPermissionCacheLifetimeUpdated;

    #endregion
    
    #region FileRemoval Config
    FileStoreFileRemovalConfigView GetFileStoreFileRemovalConfig(ApplicationDbContext context);
    /// <summary>
    /// Getter and setter here are both synchronous and share FileStoreFileRemovalConfigView.
    /// </summary>
    void SetFileStoreFileRemovalConfig(ApplicationDbContext context, FileStoreFileRemovalConfigView configView);

    #endregion

    #region Print Server
    
    /// <summary>
    /// The setter is asynchronous while GetPrintServerConfig is synchronous; both use
    /// PrintServerConfigView.
    /// </summary>
    Task SetPrintServerConfigAsync(ApplicationDbContext context, PrintServerConfigView printServerConfigView);
    PrintServerConfigView GetPrintServerConfig(ApplicationDbContext context);

    #endregion
}
