namespace Dratavo.IoT.NetStandardCommon
{
    /// <summary>
    ///     Constants for appSettings under <appSettings/> node in App.Config or
    ///     key name under <mswifidata/> in Web.Config.
    /// </summary>
    public static class MsAppConfigConstants
    {
        #region Standard Configuration Settings

        //  Web server path
        //   Example: E:\MobiControl\Platform\Web\
        //   Example: \\SomeServer\C$\Platform\Web\
        public const string WebServerRoot = "webServerRoot";

        #region Db Settings
        //These are the old db settings names, that correspond to the PA so keep them around for processing
        //old values on startup

        // Db Name
        //   Example: mw_iot_data
        public const string DbName = "dbName";

        // Db Server
        //   Example: .
        public const string DbServerName = "dbServerName";

        // Db History Name
        //    Example: mw_iot_data_history
        // Used during data migration process
        public const string DbHistoryName = "dbHistoryName";

        // Db Logging Name
        //    Example: mw_iot_data_logging
        public const string DbLoggingName = "dbLoggingName";

        // Db Dtd Name
        //   Example: mw_iot_data_dtd
        public const string DbDtdName = "dbDtdName";

        // Db Audit Name
        //   Example: mw_iot_data_audit
        public const string DbAuditName = "dbAuditName";

        // Db Credentials
        // Example: sa
        public const string DbUserId = "dbUserId";

        /// <summary>
        /// Listed in DbRelatedConfigs; DbPasswordSecured is not.
        /// </summary>
        public const string DbPassword = "dbPassword";
        public const string DbPasswordSecured = "dbPasswordSecured";

        // Db Security Type
        // true: Trusted security
        // false: Built-in database security
        public const string UseWindowsIntegratedSecurity = "useWindowsIntegratedSecurity";

        // Db Retry Time
        // To wait before HSQL DB gets ready
        public const string DbStartupRetryTimeMs = "dbStartupRetryTimeMs";

        #endregion

        #region Mobile Server Settings

        // Mobile Server Web Access URL
        //    Example: https://LOCALHOST
        public const string MsWebAccessUrl = "msWebAccessURL";

        //    Example: https://*
        public const string MsServerBindUrl = "msServerBindURL";

        // web page Base path
        //    Example: /MobiControlWeb
        public const string MsWebBasePath = "msWebBasePath";

        // When the server starts, it initializes the internal TCP servers on the set of ports specified here.
        // These are the ports that the PAs will communicate with, NOT 443 or 80, which are what DRATAVO Connect listens on.
        public const string MsListenToPaPort = "ms_listenTo_pa_port";

        // Port number to listen for cluster-related communications.
        public const string MsListenToClusterPort = "ms_listenTo_cluster_port";

        // When this PA registers with DRATAVO Connect server, make a note of the IP address of the PA and
        // set pa_conectTo_ms_ip.  The initial value should be the IP address the PA has when it first
        // registers with DRATAVO Connect.
        public const string PaConnectToMsIp = "pa_connectTo_ms_ip";
        /// <summary>
        /// Pairs with PaConnectToMsIp above.
        /// </summary>
        public const string PaConnectToMsPort = "pa_connectTo_ms_port";

        #endregion

        #region Oauth Settings

        /// <summary>
        /// Key strings do not always follow the constant names: OauthCallbackCode reads
        /// "oauthCallBackUrlCode". Config files match the string, so change a string only together
        /// with those files.
        /// </summary>
        public const string OauthServerName = "oauthServerName";
        public const string OauthCallbackUrlImplicit = "oauthCallBackUrlImplicit";
        public const string OauthCallbackCode = "oauthCallBackUrlCode";
        public const string OauthSuccessRedirect = "oauthSuccessRedirect";

        #endregion

        #region DratavoXsight Settings

        public const string DratavoXsightIssuer = "dratavoXsightIssuer";
        public const string DratavoXsightTicketAssignee = "dratavoXsightTicketAssignee";
        public const string DratavoXsightTicketMethod = "dratavoXsightTicketMethod";
        public const string DratavoXsightTicketStatus = "dratavoXsightTicketStatus";
        public const string DratavoXsightTicketDeviceIds = "dratavoXsightTicketDeviceIds";

        #endregion
        
        #region Oauth token Settings
        
        /// <summary>
        /// These keys start with "oAuth", unlike the "oauth" keys above.
        /// </summary>
        public const string OauthTokenLifetimeSeconds = "oAuthTokenLifetimeSeconds";
        public const string OauthRefreshTokenMaxPerUser = "oAuthRefreshTokenMaxPerUser";
        public const string OauthAccessTokenIdentityLifetimeSeconds = "oAuthAccessTokenIdentityLifetimeSeconds";

        #endregion

        #region Misc Settings

        /// <summary>
        /// The units of these durations, hours and frequencies are set by whatever reads them, not
        /// here.
        /// </summary>
        public const string InactivityTimeoutDuration = "inactivityTimeoutDuration";
        public const string PongTimeoutDuration = "pongTimeoutDuration";
        public const string LicenseCheckTaskHourOfDay = "licenseCheckTaskHourOfDay";
        public const string LicenseCheckTaskFrequencyInDays = "licenseCheckTaskFrequencyInDays";
        public const string NotificationServiceAddress = "notificationServiceAddress";
        public const string RuleHistoryBatchSize = "ruleHistoryBatchSize";
        public const string UserFeedbackEmail = "userFeedbackEmail";
        public const string EmailTimeoutSeconds = "emailTimeoutSeconds";
        public const string ReportRowLimit = "reportRowLimit";
        public const string CorsAllowedOrigins = "corsAllowedOrigins";

        #endregion

        #region Ping/Search Settings

        /// <summary>
        /// Ping and search limits are read per protocol adapter. The keys end in "PA" where the
        /// constant names end in "Pa".
        /// </summary>
        public const string NetworkInventorySearchPaTimeout = "networkInventorySearchPaTimeout";
        public const string NetworkInventoryPingTimeoutPerHost = "networkInventoryPingTimeoutPerHost";
        public const string NetworkInventoryPingNetworkTimeout = "networkInventoryPingNetworkTimeout";
        public const string NetworkInventoryMaxIPsPerPa = "networkInventoryMaxIPsPerPA";
        public const string NetworkInventoryParallelPingsPerPa = "networkInventoryParallelPingsPerPA";

        #endregion

        #region DeviceConnectionStatus

        /// <summary>
        /// The key text itself states its unit in minutes.
        /// </summary>
        public const string DeviceConnectionStatusTaskFrequencyInMinutes = "deviceConnectionStatusTaskFrequencyInMinutes";

        #endregion

        #region PA Statistics
        public const string EnablePrintingOfPaStatistics = "enablePrintingOfPaStatistics";
        public const string PaStatisticsPrintingInterval = "paStatisticsPrintingInterval";
        #endregion

        #region Certified Devices

        /// <summary>
        /// File and directory paths for certified device data.
        /// </summary>
        public const string CertifiedDevicesFile = "certifiedDevicesFile";
        public const string DeviceImagesDir = "deviceImagesDir";

        #endregion

        #region Protocol Capabilities

        /// <summary>
        /// The only key here that starts with an uppercase letter.
        /// </summary>
        public const string ProtocolBaseDir = "ProtocolBaseDir";

        #endregion

        #region Semantic Tagging

        public const string SemanticConvertersBaseDir = "semanticConvertersBaseDir";

        #endregion

        #region SemanticModels

        /// <summary>
        /// Each content type below pairs a base directory key with a file extension key where one
        /// exists.
        /// </summary>
        public const string SemanticModelsBaseDir = "semanticModelsBaseDir";
        public const string SemanticModelFileExtension = "semanticModelFileExtension";

        #endregion

        #region Custom Device Views

        public const string DeviceViewsBaseDir = "deviceViewsBaseDir";
        public const string DeviceViewsFileExtension = "deviceViewsFileExtension";

        #endregion

        #region Property Renderers

        public const string PropertyRendererDefinitionsBaseDir = "propertyRendererDefinitionsBaseDir";
        public const string PropertyRendererDefinitionsFileExtension = "propertyRendererDefinitionsFileExtension";

        #endregion

        #region Translations

        public const string TranslationsBaseDir = "translationsBaseDir";

        #endregion

        #region Canvases

        public const string CanvasesBaseDir = "canvasesBaseDir";

        #endregion

        #region File Encryption

        // Encryption Key
        // Used for storing encryption key
        public const string EncryptionKeySecured = "encryptionKeySecured";
        /// <summary>
        /// Lives alongside EncryptionKeySecured; neither key is in DbRelatedConfigs or
        /// DoNotSyncConfigs.
        /// </summary>
        public const string EncryptionCertificateFileName = "encryptionCertificateFileName";
        public const string EncryptionKeyUnsecured = "encryptionKeyUnsecured";

        #endregion

        #region Logging Service

        // Anwhere a service is used to collect logs and status info.
        // This is typically Webab in DRATAVO Connect's case.
        public const string LoggingServiceAddress = "loggingServiceAddress";

        #endregion

        #region Certificate Auto Renewal

        // At what hour [0-23] to kickoff the certificate auto renewal
        public const string CertificateAutoRenewalScheduleHourOfDay = "certificateAutoRenewalScheduleHourOfDay";

        // Number of days, before certificate expiry, when we should generate a new certificate
        public const string CertificateAutoRenewalGenerationDayOffset = "certificateAutoRenewalGenerationDayOffset";

        /// <summary>
        /// Completes the auto-renewal schedule, hour and day offset keys above.
        /// </summary>
        public const string CertificateAutoRenewalParallelRenew = "certificateAutoRenewalParallelRenew";

        // Responsible for sending certificate to devices after auto-renewal
        public const string CertificateAutoDeployBatchSize = "certificateAutoDeployBatchSize";

        /// <summary>
        /// The key text is "certificateAutoDeployDeployMs", not "...DelayMs"; existing config files
        /// carry that exact text.
        /// </summary>
        public const string CertificateAutoDeployDelayMs = "certificateAutoDeployDeployMs";

        /// <summary>
        /// Read with CertificateAutoDeployBatchSize and CertificateAutoDeployDelayMs above.
        /// </summary>
        public const string CertificateAutoDeployDaysToRetry = "certificateAutoDeployDaysToRetry";
        #endregion

        #region File Store

        /// <summary>
        /// Base url of the DRATAVO Connect file store
        /// </summary>
        public const string FileStoreBaseUrl = "fileStoreBaseUrl";

        /// <summary>
        /// DRATAVO Connect file store https port
        /// </summary>
        public const string FileStorePortHttps = "fileStorePortHttps";

        /// <summary>
        /// DRATAVO Connect file store http port
        /// </summary>
        public const string FileStorePortHttp = "fileStorePortHttp";

        /// <summary>
        /// DRATAVO Connect file store certificate config name
        /// </summary>
        public const string FileStoreClientApiTokenCertConfigName = "fileStoreClientApiTokenCert";

        #endregion

        #region tenancy

        /// <summary>
        /// Id of the tenant for the instance of Connect. Will be unique across all Connect instances
        /// </summary>
        public const string TenantId = "tenantId";

        #endregion

        #region Management server security
        /// <summary>
        /// Flag for enabling management server certificate from the certificate. 
        /// </summary>
        public const string UseHttpCertificateFromTrustStore = "useHttpCertificateFromTrustStore";

        /// <summary>
        /// Thumbprint of the certificate for securing the management server http interface.
        /// </summary>
        public const string HttpCertificateThumbprint = "httpCertificateThumbprint";

        /// <summary>
        /// Thumbprint of the root certificate for securing the management server http interface.
        /// </summary>
        public const string HttpRootCertificateThumbprint = "httpRootCertificateThumbprint";

        #endregion
        #endregion
        /// <summary>
        /// Sits outside the Standard Configuration Settings region and in neither list below.
        /// </summary>
        public const string UserPermissionsCacheTimeSeconds = "userPermissionsCacheTimeSeconds";

        // Used by PA Settings > Sync > Database Sync
        public static readonly string[] DbRelatedConfigs =
        {
            DbName,
            DbServerName,
            DbHistoryName,
            DbLoggingName,
            DbDtdName,
            DbAuditName,
            DbUserId,
            DbPassword,
            UseWindowsIntegratedSecurity,
            DbStartupRetryTimeMs
        };

        // Used by CA, ManageAPI & MsAppConfigManager (in MS)
        public static readonly string[] DoNotSyncConfigs =
        {
            WebServerRoot,
            // webServerRoot is a path to DRATAVO Connect Web. In CA, MA, MS context, it is path local to that component.
            //  Example: webServerRoot <= \\MC-APP1\Web\
            //  PA syncs this path from MS. In other production config
            //  PA may not be able to access DRATAVO Connect web base on MC-APP1
            //  But, MC-APP2 may have access to MC-APP1 path
            //  Example: webServerRoot <= \\MC-APP1\Web\
            LoggingServiceAddress
        };
    }
}
