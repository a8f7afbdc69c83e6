using System;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer
{
    /// <summary>
    /// Process-wide settings held in static properties, so every reader sees the last value written
    /// and nothing here synchronizes writes. Main assigns ComponentId before logging is configured;
    /// the other properties are assigned in code not shown here. Until a property is assigned it
    /// holds its type default: null for strings, arrays and ConnectionStrings, 0 for ints and false
    /// for bools. Units differ from property to property (milliseconds, seconds, minutes, days,
    /// hours of day), so check the name and summary before converting or comparing values.
    /// </summary>
    public static class MSParameterInfo
    {
        /// <summary>
        /// Gets or sets the SQL connection string to the main DB.
        /// </summary>
        public static ConnectionStrings SqlConnectionStringMain { get; set; }

        /// <summary>
        /// Gets or sets the SQL connection string to the history DB.
        /// </summary>
        public static ConnectionStrings SqlConnectionStringHistorical { get; set; }

        /// <summary>
        /// Gets or sets the SQL connection string to the logging string
        /// </summary>
        public static ConnectionStrings SqlConnectionStringLogging { get; set; }

        /// <summary>
        /// Gets or sets the SQL connection string to the DDT DB.
        /// </summary>
        public static ConnectionStrings SqlConnectionStringDtd { get; set; }

        /// <summary>
        /// Gets or sets the SQL connection string to the installer DB.
        /// </summary>
        public static ConnectionStrings SqlConnectionStringInstaller { get; set; }

        /// <summary>
        /// Gets or sets the SQL connection string to the audit DB.
        /// </summary>
        public static ConnectionStrings SqlConnectionStringAudit { get; set; }

        /// <summary>
        /// Gets or sets the number of milliseconds to retry after the first failure.
        /// </summary>
        public static int SqlStartupRetryTimeMs { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the SQL connection shall use windows integrated security.
        /// </summary>
        public static bool SqlUseWindowsIntegratedSecurity { get; set; }

        /// <summary>
        /// Gets or sets the path of the SQL server instance.
        /// </summary>
        public static string SqlServerName { get; set; }

        /// <summary>
        /// Gets or sets the user name for the SQL server instance.
        /// </summary>
        public static string SqlUserId { get; set; }

        /// <summary>
        /// Gets or sets the password for the SQL server instance.
        /// </summary>
        public static string SqlPassword { get; set; }

        /// <summary>
        /// Gets or sets the name of the main SQL database.
        /// </summary>
        public static string SqlDbMsName { get; set; }

        /// <summary>
        /// Gets or sets the name of the history SQL database.
        /// </summary>
        public static string SqlDbHistoryName { get; set; }

        /// <summary>
        /// Gets or sets the name of the logging SQL database.
        /// </summary>
        public static string SqlDbLoggingName { get; set; }

        /// <summary>
        /// Gets or sets the name of the DD SQL database.
        /// </summary>
        public static string SqlDbDtdName { get; set; }

        /// <summary>
        /// Gets or sets the name of the installer SQL database.
        /// </summary>
        public static string SqlDbInstallerName { get; set; }

        /// <summary>
        /// Gets or sets the name of the audit SQL database.
        /// </summary>
        public static string SqlDbAuditName { get; set; }

        /// <summary>
        /// Gets or sets the full path of the root directory of the Web Server service.
        /// </summary>
        public static string WebServerRoot { get; set; }

        /// <summary>
        /// Gets or sets the Uri Prefix for the ManagementServer REST API.
        /// </summary>
        public static string ServerBindUrl { get; set; }

        /// <summary>
        /// Gets or sets the Path Prefix for the ManagementServer REST API.
        /// </summary>
        public static string WebBasePath { get; set; }

        /// <summary>
        /// Gets or sets the full path of the callback url to the AS for Implicit authentication.
        /// </summary>
        public static string OauthCallBackUrlImplicit { get; set; }

        /// <summary>
        /// Gets or sets the full path of the callback url to the AS for the Authentication Code exchange.
        /// </summary>
        public static string OauthCallBackUrlCode { get; set; }

        /// <summary>
        /// Gets or sets the host name of the OAuth authentication server.
        /// </summary>
        public static string OauthServerName { get; set; }

        /// <summary>
        /// Gets or sets the path to redirect after successful login.
        /// </summary>
        public static string OauthFinishSuccessRedirect { get; set; }

        /// <summary>
        /// Gets or sets the full path of the root directory of the PA protocol definition files.
        /// </summary>
        public static string ProtocolBaseDir { get; set; }

        /// <summary>
        /// Gets or sets the full path of the root directory of the semantic definition files.
        /// </summary>
        public static string SemanticModelBaseDir { get; set; }

        /// <summary>
        /// Gets or sets the full path of the root directory of the semantic converters definition files.
        /// </summary>
        public static string SemanticConvertersBaseDir { get; set; }

        /// <summary>
        /// Gets or sets the full path of the root directory of the semantic interpreters definition files.
        /// </summary>
        public static string SemanticInterpretersBaseDir { get; set; }

        /// <summary>
        /// Gets or sets the full path of the root directory of the semantic translations definition files.
        /// </summary>
        public static string TranslationsBaseDir { get; set; }

        /// <summary>
        /// Gets or sets the full path of the root directory of the canvas definition files.
        /// </summary>
        public static string CanvasesBaseDir { get; set; }

        /// <summary>
        /// Gets or sets the file extension of the semantic model definition files.
        /// </summary>
        public static string SemanticModelFileExtension { get; set; }

        /// <summary>
        /// Location of the FIPS Certified Devices JSON file that will be used to update the CFList of each device for certified device logging.
        /// </summary>
        public static string CertifiedDevicesFile { get; set; }

        /// <summary>
        /// Gets or sets the full path of the root directory for the device images.
        /// </summary>
        public static string DeviceImagesDir { get; set; }

        /// <summary>
        /// Gets or sets the full path of the root directory of the semantic device view definition files.
        /// </summary>
        public static string DeviceViewsBaseDir { get; set; }

        /// <summary>
        /// Gets or sets the file extension of the device view definition files.
        /// </summary>
        public static string DeviceViewsFileExtension { get; set; }

        /// <summary>
        /// Gets or sets the full path of the root directory of the property renderer definition files.
        /// </summary>
        public static string PropertyRendererDefinitionsBaseDir { get; set; }

        /// <summary>
        /// Gets or sets the file extension of the property renderer definition files.
        /// </summary>
        public static string PropertyRendererDefinitionsFileExtension { get; set; }

        /// <summary>
        /// Gets or sets the OAuth Access Token lifetime in seconds that will be used in initial token generation.
        /// </summary>
        public static int OauthAccessTokenIdentityLifetimeSeconds { get; set; }

        /// <summary>
        /// Gets or sets the OAuth API Access Token lifetime in seconds.
        /// This time is used by API client to refresh the token.
        /// </summary>
        public static int OauthAccessTokenLifetimeSeconds { get; set; }

        /// <summary>
        /// Gets or sets the OAuth refresh token max per users.
        /// </summary>
        public static int OAuthRefreshTokenMaxPerUser { get; set; }

        /// <summary>
        /// Gets or sets the component ID of the management service.
        /// This id is generated and stored in the config file.
        /// </summary>
        public static string ComponentId { get; set; }

        /// <summary>
        /// Gets or sets the port used by the protocol adapters.
        /// </summary>
        public static int ProtocolAdapterPort { get; set; }

        /// <summary>
        /// Gets or sets the hour of day when the license check task will run. 0-23.
        /// </summary>
        public static int LicenseCheckTaskHourOfDay { get; set; }

        /// <summary>
        /// Gets or sets the frequency in days when the license check task will run.
        /// </summary>
        public static int LicenseCheckTaskFrequencyInDays { get; set; }

        /// <summary>
        /// Gets or sets the unique id used to communicate to the Connect web app.
        /// This value is the id associated to this service.
        /// </summary>
        public static string ConnectEntityId { get; set; }

        /// <summary>
        /// Gets or sets the Identity Server login.
        /// </summary>
        public static string ConnectIdentityLogin { get; set; }

        /// <summary>
        /// Gets or sets the Identity Server logout.
        /// </summary>
        public static string ConnectIdentityLogout { get; set; }

        /// <summary>
        /// Gets or sets the Identity Server metadata.
        /// </summary>
        public static string ConnectIdentityMetadata { get; set; }

        /// <summary>
        /// Gets or sets the User feedback email.
        /// </summary>
        public static string UserFeedbackEmail { get; set; }

        /// <summary>
        /// Gets or sets the maximum email passing time of the management service in seconds. If the email passing time exceed the limit it will return without sending.
        /// </summary>
        public static int EmailTimeoutSeconds { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of rows returned from a query in the Report Service.
        /// </summary>
        public static int ReportRowLimit { get; set; }

        /// <summary>
        /// Gets or sets the encryption key for secured values
        /// </summary>
        public static string EncryptionKeySecured { get; set; }

        /// <summary>
        /// Gets or sets the seconds of inactivity before the device disconnects.
        /// </summary>
        public static int InactivityTimeoutDuration { get; set; }

        /// <summary>
        /// Gets or sets the second duration after which connection is terminated if keep-alive response is not received.
        /// </summary>
        public static int PongTimeoutDuration { get; set; }

        /// <summary>
        /// Gets or sets the origins allowed by the CORS policy.
        /// </summary>
        public static string[] CorsAllowedOrigins { get; set; }

        /// <summary>
        /// Maximum amount of time (in seconds) a protocol adapter can spend discovering host names on a single
        /// network in a network inventory scan.
        /// </summary>
        public static int NetworkInventorySearchPaTimeout { get; set; }

        /// <summary>
        /// Maximum amount of time (in msecs) to wait for a response after PING of a single host
        /// </summary>
        public static int NetworkInventoryPingTimeoutPerHost { get; set; }

        /// <summary>
        /// Total maximum amount of time (in msecs) to wait for responses to complete all the PING in Ping-sweep of a single network
        /// </summary>
        public static int NetworkInventoryPingNetworkTimeout { get; set; }

        /// <summary>
        /// Maximum number of IP addresses that a PA worker will attempt to ping-sweep at a time.
        /// </summary>
        public static int NetworkInventoryMaxIPsPerPA { get; set; }

        /// <summary>
        /// Number of parallel PINGs run by each thread in a PA
        /// </summary>
        public static int NetworkInventoryParallelPingsPerPA { get; set; }

        /// <summary>
        /// Frequency of the task scheduled to update the connection status of devices
        /// </summary>
        public static int DeviceConnectionStatusTaskFrequencyInMinutes { get; set; }

        /// <summary>
        /// Enables printing of PA count and workload statistics
        /// </summary>
        public static bool EnablePrintingOfPaStatistics { get; set; }

        /// <summary>
        /// Seconds between each printing of PA connection statistics. 0 or smaller means print every time a PA heart-beat statistics is received
        /// </summary>
        public static int PaStatisticsPrintingInterval { get; set; }

        /// <summary>
        /// Assignee of ticket send to Sotixsight.
        /// </summary>
        public static string DratavoXsightTicketAssignee { get; set; }

        /// <summary>
        /// Ticket method to be sent to Sotixsight.
        /// </summary>
        public static string DratavoXsightTicketMethod { get; set; }

        /// <summary>
        /// Ticket status to be sent to Sotixsight.
        /// </summary>
        public static string DratavoXsightTicketStatus { get; set; }

        /// <summary>
        /// Devices to be sent to Sotixsight.
        /// </summary>
        public static string DratavoXsightTicketDeviceIds { get; set; }

        /// <summary>
        /// Notification server listen URI.
        /// </summary>
        public static string NotificationServiceUri { get; set; }

        /// <summary>
        /// CertificateAutoRenewalScheduleHourOfDay.
        /// </summary>
        public static int CertificateAutoRenewalScheduleHourOfDay { get; set; }

        /// <summary>
        /// CertificateAutoRenewalGenerationDayOffset.
        /// </summary>
        public static int CertificateAutoRenewalGenerationDayOffset { get; set; }

        /// <summary>
        /// CertificateAutoRenewalParallelRenew.
        /// </summary>
        public static int CertificateAutoRenewalParallelRenew { get; set; }

        /// <summary>
        /// CertificateAutoDeployBatchSize.
        /// </summary>
        public static int CertificateAutoDeployBatchSize { get; set; }

        /// <summary>
        /// Delay between certificate deployments in milliseconds to prevent overwhelming MDDS.
        /// </summary>
        public static int CertificateAutoDeployDelayMs { get; set; }

        /// <summary>
        /// Certificate Deploy timeout for file action.
        /// </summary>
        public static int CertificateDeployFileActionTimeoutMin { get; set; }

        /// <summary>
        /// Certificate Retry day number for deployment.
        /// </summary>
        public static int CertificateAutoDeployDaysToRetry { get; set; }

        /// <summary>
        /// TenantId of the current MS.
        /// </summary>
        public static string TenantId { get; set; }

        /// <summary>
        /// Logging Service Address.
        /// </summary>
        public static string LoggingServiceAddress { get; set; }

        /// <summary>
        /// TLS encryption certificate file name. File is looked up in the application executable folder.
        /// </summary>
        public static string EncryptionCertificateFileName { get; set; }

        /// <summary>
        /// Uses HTTP certificate from machine trust store instead of PFX file.
        /// </summary>
        public static bool UseHttpCertificateFromTrustStore { get; set; }

        /// <summary>
        /// HTTP certificate thumbprint to search in machine trust store.
        /// </summary>
        public static string HttpCertificateThumbprint { get; set; }

        /// <summary>
        /// User Permissions cache time.
        /// </summary>
        public static int UserPermissionsCacheTimeSeconds { get; set; }

        /// <summary>
        /// The maximum time to expire the transaction in milliseconds.
        /// </summary>
        public static int MaxTransactionTimeoutInMs { get; set; }

        /// <summary>
        /// The maximum time to expire the meta transaction in milliseconds.
        /// </summary>
        public static int MaxMetatransactionTimeoutInMs { get; set; }

        /// <summary>
        /// The maximum number of inserts queued for historical database.
        /// </summary>
        public static int MaxHistoricalDataDBInsertQueueSize { get; set; }

        /// <summary>
        /// TE PA incoming message processing tasks count.
        /// </summary>
        public static int TePaIncomingProcessingTasksPerCore { get; set; }

        /// <summary>
        /// Value that indicates the regular expression matching options.
        /// </summary>
        public static int RegexMatchTimeoutInMs { get; set; }

        /// <summary>
        /// FileStore Periodic Retry Time in seconds for Root Certificate.
        /// </summary>
        public static int FileStoreRootCertificatePeriodicRetryTimeSeconds { get; set; }

        /// <summary>
        /// Indicates how often will the CloudLink Certificate Generation Job get invoked.
        /// </summary>
        public static int CloudLinkCertRenewJobFrequencyDays { get; set; }

        /// <summary>
        /// The maximum days BEFORE the certificate's expiration, when the Renew process should be requested.
        /// </summary>
        public static int CloudLinkCertRenewDaysBefore { get; set; }

        /// <summary>
        /// CloudLink Broker Address to return to its devices by default.
        /// </summary>
        public static string CloudLinkBrokerAddr { get; set; }

        /// <summary>
        /// The maximum number of devices to load from DB ina single query when trying to  find unmapped devices.
        /// </summary>
        public static int MaxDevicesPerDbQuery { get; set; }

        /// <summary>
        /// When finding unmapped device list, if there are more devices than this number in the same DB query, it will be done per PA instead, and then intersected with other Pas.
        /// </summary>
        public static int DeviceAssignmentDeviceThreshold { get; set; }

        /// <summary>
        /// The maximum byte size o the value of the (PayLoad) variable interpreted by MS.
        /// </summary>
        public static int FirmwareInterpretMaxBytes { get; set; }

        /// <summary>
        /// Max attempts for Pa(s) trying to connect to TL for the same update request until success, before giving up.
        /// </summary>
        public static int PaRemoteUpdateMaxAttempts { get; set; }

        /// <summary>
        /// For a given PA Update Request, the overall amount of time that the PA can get additional connection
        /// requests, since the request made to target Pa to start its connection TL process.
        /// The overall amount of time, since the request arrives at Target PA to finish its flow and send back
        /// the response to MS, seconds.
        /// </summary>
        public static int PaRemoteUpdateOverallTimeoutSeconds { get; set; }

        /// <summary>
        /// Max time in which Activity tracker DB table updated, seconds.
        /// </summary>
        public static int ActivityTrackingDbSyncIntervalSeconds { get; set; }

        /// <summary>
        /// How long AD Group access results can be cached, in minutes.
        /// </summary>
        public static int LdapUserGroupCacheExpirationMinutes { get; set; }

        /// <summary>
        /// Gets or sets the session identifier.
        /// </summary>
        public static string SessionId { get; set; }

        /// <summary>
        /// Default repeating limit.
        /// </summary>
        public static int RuleRepeatsLimit { get; set; }

        /// <summary>
        /// Increase TransactionEngine semanticEvent executionQueue size.
        /// </summary>
        public static int RuleRepeatsQueueSize { get; set; }

        /// <summary>
        /// Print Server listen port.
        /// </summary>
        public static int PrintServerListenPort { get; set; }

        /// <summary>
        /// Indicates the device types that are allowed to have Google Cloud Pub/Sub actions, separated by commas.
        /// </summary>
        public static string GoogleCloudPubSubActionAllowedDeviceTypesCommaSeparated { get; set; }

        /// <summary>
        /// External integration logger configurations, serialized as list of ExternalIntegrationLoggerConfiguration.
        /// </summary>
        public static string ExternalIntegrationLoggerConfigurationsJson { get; set; }
    }
}
