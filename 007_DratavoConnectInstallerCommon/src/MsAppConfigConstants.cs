/*
 * Key texts for configuration lookups are kept here as compile-time constants, along with two
 * arrays that group some of them. Keys are matched as the exact text written, and the styles are
 * mixed: mostly camelCase, some snake_case, one PascalCase, and several constant names that differ
 * from their key text. Because these are const, the compiler inlines their values into every
 * assembly that uses them. Changing a key text therefore takes effect only after those callers are
 * recompiled. Both arrays are built from these constants, so declaring a new key does not add it
 * to either list.
 */
namespace Dratavo.Connect.Common;

/// <summary>
/// This class maintains a list all the keys in app.config and the key-value constraints.
/// </summary>
public static class MsAppConfigConstants
{
    /// <summary>
    /// This is the only int constant; it is a default port value, not a key name like the others.
    /// </summary>
    public const int DefaultMsPort = 4649;
    /// <summary>
    /// It is declared before the two section comments and is not in DbRelatedConfigs.
    /// </summary>
    public const string WebServerRoot = "webServerRoot";

    //These keys are to read the ConnectionStrings configuration from
    public const string DbName = "dbName";
    /// <summary>
    /// Every key from here to DbStartupRetryTimeMs is in DbRelatedConfigs except DbPasswordSecured.
    /// The array lists DbAuditName before DbInstallerName, which is the reverse of the declaration
    /// order here.
    /// </summary>
    public const string DbServerName = "dbServerName";
    public const string DbHistoryName = "dbHistoryName";
    public const string DbLoggingName = "dbLoggingName";
    public const string DbDtdName = "dbDtdName";
    public const string DbInstallerName = "dbInstallerName";
    public const string DbAuditName = "dbAuditName";
    public const string DbUserId = "dbUserId";
    public const string DbPassword = "dbPassword";
    public const string DbPasswordSecured = "dbPasswordSecured";
    public const string UseWindowsIntegratedSecurity = "useWindowsIntegratedSecurity";
    public const string DbStartupRetryTimeMs = "dbStartupRetryTimeMs";

    //These keys are to read the AppSetting configuration from
    public const string MsWebAccessUrl = "msWebAccessURL";
    /// <summary>
    /// These two key texts end in uppercase "URL", while their constant names end in "Url".
    /// </summary>
    public const string MsServerBindUrl = "msServerBindURL";
    public const string MsWebBasePath = "msWebBasePath";
    /// <summary>
    /// These keys use snake_case with embedded camelCase, such as "ms_listenTo_pa_port". The lookup
    /// text must keep that exact form.
    /// </summary>
    public const string MsListenToPaPort = "ms_listenTo_pa_port";
    public const string MsListenToClusterPort = "ms_listenTo_cluster_port";
    public const string PaConnectToMsIp = "pa_connectTo_ms_ip";
    public const string PaConnectToMsPort = "pa_connectTo_ms_port";
    public const string OauthServerName = "oauthServerName";
    public const string OauthCallbackUrlImplicit = "oauthCallBackUrlImplicit";
    /// <summary>
    /// The key text "oauthCallBackUrlCode" contains "Url" and a capital B, neither of which is in
    /// the constant name.
    /// </summary>
    public const string OauthCallbackCode = "oauthCallBackUrlCode";
    public const string OauthSuccessRedirect = "oauthSuccessRedirect";
    public const string DratavoXsightTicketAssignee = "dratavoXsightTicketAssignee";
    public const string DratavoXsightTicketMethod = "dratavoXsightTicketMethod";
    public const string DratavoXsightTicketStatus = "dratavoXsightTicketStatus";
    public const string DratavoXsightTicketDeviceIds = "dratavoXsightTicketDeviceIds";
    /// <summary>
    /// These three key texts begin with "oAuth", with a capital A, while OauthServerName uses
    /// "oauth". Each key's exact text must be copied, not inferred from its neighbours.
    /// </summary>
    public const string OauthTokenLifetimeSeconds = "oAuthTokenLifetimeSeconds";
    public const string OauthRefreshTokenMaxPerUser = "oAuthRefreshTokenMaxPerUser";
    public const string OauthAccessTokenIdentityLifetimeSeconds = "oAuthAccessTokenIdentityLifetimeSeconds";
    public const string InactivityTimeoutDuration = "inactivityTimeoutDuration";
    /// <summary>
    /// SqlCommandTimeoutInSec is in MigratedFromJsonFileToDb, but SqlConnectTimeoutInSec on the
    /// next line is not.
    /// </summary>
    public const string SqlCommandTimeoutInSec = "sqlCommandTimeoutInSec";
    public const string SqlConnectTimeoutInSec = "sqlConnectTimeoutInSec";
    public const string PongTimeoutDuration = "pongTimeoutDuration";
    public const string LicenseCheckTaskHourOfDay = "licenseCheckTaskHourOfDay";
    public const string LicenseCheckTaskFrequencyInDays = "licenseCheckTaskFrequencyInDays";
    /// <summary>
    /// NotificationServiceAddress is not in MigratedFromJsonFileToDb, although
    /// LoggingServiceAddress is.
    /// </summary>
    public const string NotificationServiceAddress = "notificationServiceAddress";
    public const string UserFeedbackEmail = "userFeedbackEmail";
    public const string EmailTimeoutSeconds = "emailTimeoutSeconds";
    public const string ReportRowLimit = "reportRowLimit";
    public const string CorsAllowedOrigins = "corsAllowedOrigins";
    public const string NetworkInventorySearchPaTimeout = "networkInventorySearchPaTimeout";
    public const string NetworkInventoryPingTimeoutPerHost = "networkInventoryPingTimeoutPerHost";
    public const string NetworkInventoryPingNetworkTimeout = "networkInventoryPingNetworkTimeout";
    /// <summary>
    /// The key texts end in uppercase "PA", while the constant names use "Pa".
    /// </summary>
    public const string NetworkInventoryMaxIPsPerPa = "networkInventoryMaxIPsPerPA";
    public const string NetworkInventoryParallelPingsPerPa = "networkInventoryParallelPingsPerPA";
    public const string DeviceConnectionStatusTaskFrequencyInMinutes = "deviceConnectionStatusTaskFrequencyInMinutes";
    public const string EnablePrintingOfPaStatistics = "enablePrintingOfPaStatistics";
    public const string PaStatisticsPrintingInterval = "paStatisticsPrintingInterval";
    public const string CertifiedDevicesFile = "certifiedDevicesFile";
    public const string DeviceImagesDir = "deviceImagesDir";
    /// <summary>
    /// This key text starts with an uppercase letter, unlike the other directory keys around it.
    /// </summary>
    public const string ProtocolBaseDir = "ProtocolBaseDir";
    public const string SemanticConvertersBaseDir = "semanticConvertersBaseDir";
    public const string SemanticInterpretersBaseDir = "semanticInterpretersBaseDir";
    public const string SemanticModelsBaseDir = "semanticModelsBaseDir";
    public const string SemanticModelFileExtension = "semanticModelFileExtension";
    public const string DeviceViewsBaseDir = "deviceViewsBaseDir";
    public const string DeviceViewsFileExtension = "deviceViewsFileExtension";
    public const string PropertyRendererDefinitionsBaseDir = "propertyRendererDefinitionsBaseDir";
    public const string PropertyRendererDefinitionsFileExtension = "propertyRendererDefinitionsFileExtension";
    public const string TranslationsBaseDir = "translationsBaseDir";
    public const string CanvasesBaseDir = "canvasesBaseDir";
    public const string EncryptionKeySecured = "encryptionKeySecured";
    public const string EncryptionCertificateFileName = "encryptionCertificateFileName";
    public const string EncryptionKeyUnsecured = "encryptionKeyUnsecured";
    /// <summary>
    /// LoggingServiceAddress is one of the keys listed in MigratedFromJsonFileToDb.
    /// </summary>
    public const string LoggingServiceAddress = "loggingServiceAddress";
    public const string CertificateAutoRenewalScheduleHourOfDay = "certificateAutoRenewalScheduleHourOfDay";
    public const string CertificateAutoRenewalGenerationDayOffset = "certificateAutoRenewalGenerationDayOffset";
    public const string CertificateAutoRenewalParallelRenew = "certificateAutoRenewalParallelRenew";
    public const string CertificateAutoDeployBatchSize = "certificateAutoDeployBatchSize";
    /// <summary>
    /// The key text ends in "DeployMs", not "DelayMs"; configuration files must use the key text.
    /// </summary>
    public const string CertificateAutoDeployDelayMs = "certificateAutoDeployDeployMs";
    public const string CertificateAutoDeployDaysToRetry = "certificateAutoDeployDaysToRetry";
    public const string FileStoreBaseUrl = "fileStoreBaseUrl";
    public const string FileStorePortHttps = "fileStorePortHttps";
    public const string FileStorePortHttp = "fileStorePortHttp";
    /// <summary>
    /// The constant name ends in "ConfigName", but the key text is only
    /// "fileStoreClientApiTokenCert".
    /// </summary>
    public const string FileStoreClientApiTokenCertConfigName = "fileStoreClientApiTokenCert";
    public const string TenantId = "tenantId";
    public const string UseHttpCertificateFromTrustStore = "useHttpCertificateFromTrustStore";
    public const string HttpCertificateThumbprint = "httpCertificateThumbprint";
    public const string HttpRootCertificateThumbprint = "httpRootCertificateThumbprint";
    public const string UserPermissionsCacheTimeSeconds = "userPermissionsCacheTimeSeconds";
    /// <summary>
    /// Both transaction timeout keys are in MigratedFromJsonFileToDb.
    /// </summary>
    public const string MaxTransactionTimeoutInMs = "maxTransactionTimeoutInMs";
    public const string MaxMetatransactionTimeoutInMs = "maxMetatransactionTimeoutInMs";
    /// <summary>
    /// The key text contains uppercase "DB"; this key is in MigratedFromJsonFileToDb.
    /// </summary>
    public const string MaxHistoricalDataDBInsertQueueSize = "maxHistoricalDataDBInsertQueueSize";
    /// <summary>
    /// Unlike the keys on the lines around it, this one is not in MigratedFromJsonFileToDb.
    /// </summary>
    public const string TePaIncomingProcessingTasksPerCore = "tePaIncomingProcessingTasksPerCore";
    /// <summary>
    /// RegexMatchTimeoutInMs is in MigratedFromJsonFileToDb.
    /// </summary>
    public const string RegexMatchTimeoutInMs = "regexMatchTimeoutInMs";
    public const string FileStoreRootCertificatePeriodicRetryTimeSeconds = "fileStoreRootCertificatePeriodicRetryTimeSeconds";
    public const string CloudLinkCertRenewJobFrequencyDays = "cloudLinkCertRenewJobFrequencyDays";
    public const string CloudLinkCertRenewDaysBefore = "cloudLinkCertRenewDaysBefore";
    public const string CloudLinkBrokerAddr = "cloudLinkBrokerAddr";
    /// <summary>
    /// The key text "maxDevicesPerQuery" differs from the constant name; the key text is what is
    /// looked up.
    /// </summary>
    public const string MaxDevicesPerDbQuery = "maxDevicesPerQuery";
    public const string DeviceAssignmentDeviceThreshold = "deviceAssignmentDeviceThreshold";
    /// <summary>
    /// A dotted key addresses a nested setting under oneTimeInitSettings.
    /// </summary>
    public const string OverridePaName = "oneTimeInitSettings.overridePaName";
    public const string FirmwareInterpretMaxBytes = "firmwareInterpretMaxBytes";
    public const string PaRemoteUpdateMaxAttempts = "paRemoteUpdateMaxAttempts";
    public const string PaRemoteUpdateOverallTimeoutSeconds = "paRemoteUpdateOverallTimeoutSeconds";
    public const string ActivityTrackingDbSyncIntervalSeconds = "activityTrackingDbSyncIntervalSeconds";
    public const string LdapUserGroupCacheExpirationMinutes = "ldapUserGroupCacheExpirationMinutes";
    /// <summary>
    /// Both thread-pool multiplier keys are in MigratedFromJsonFileToDb.
    /// </summary>
    public const string MinThreadPoolMultiplier = "minThreadPoolMultiplier";
    public const string ThreadPoolMultiplier = "threadPoolMultiplier";

    /// <summary>
    /// These five keys all appear in MigratedFromJsonFileToDb. Their texts differ from their
    /// constant names; for example, ResourcesConfiguration reads "resourceMonitor". A key added to
    /// this group must also be added to that array by hand.
    /// </summary>
    public const string ActionSchedulerConfig = "actionScheduler";
    public const string TelemetrySettings = "telemetrySettings";
    public const string WorkflowSettings = "workflowSettings";
    public const string ActivityTrackingConfig = "activityTracking";
    public const string ResourcesConfiguration = "resourceMonitor";
    /// <summary>
    /// The two rule-repeat keys are declared next to the section keys above but are not in
    /// MigratedFromJsonFileToDb.
    /// </summary>
    public const string RuleRepeatsLimit = "ruleRepeatsLimit";
    public const string RuleRepeatsQueueSize = "ruleRepeatsQueueSize";

    /// <summary>
    /// Keys read from the connection-strings configuration. DbPasswordSecured is not in this list.
    /// </summary>
    public static readonly string[] DbRelatedConfigs =
    [
        DbName,
        DbServerName,
        DbHistoryName,
        DbLoggingName,
        DbDtdName,
        DbAuditName,
        DbInstallerName,
        DbUserId,
        DbPassword,
        UseWindowsIntegratedSecurity,
        DbStartupRetryTimeMs
    ];

    /// <summary>
    /// Keys whose values live in the database instead of the JSON configuration file.
    /// </summary>
    public static readonly string[] MigratedFromJsonFileToDb =
    [
        ActionSchedulerConfig,
        TelemetrySettings,
        WorkflowSettings,
        ActivityTrackingConfig,
        ResourcesConfiguration,
        LoggingServiceAddress,
        MinThreadPoolMultiplier,
        ThreadPoolMultiplier,
        MaxTransactionTimeoutInMs,
        MaxMetatransactionTimeoutInMs,
        SqlCommandTimeoutInSec,
        RegexMatchTimeoutInMs,
        MaxHistoricalDataDBInsertQueueSize
    ];
}
