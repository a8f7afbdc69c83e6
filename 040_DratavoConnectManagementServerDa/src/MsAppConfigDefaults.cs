/*
 * Holds a fixed table that maps setting keys to string values. Numbers, flags and timeouts are all
 * stored as text, so any reader must parse them, and some entries hold empty strings rather than
 * being absent. Several entries are relative paths three directory levels up, which resolve
 * against whatever base directory the reading code applies. File-pattern entries differ in form:
 * some carry a "*." wildcard prefix and one is a bare extension, so each consumer must expect the
 * form its key uses.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Database
{
    /// <summary>
    /// Default values for Dratavo Connect Micro Management Server MsAppConfig settings
    /// </summary>
    public static class MsAppConfigDefaults
    {
        /// <summary>
        /// The property is expression-bodied, so every read builds a fresh dictionary. A caller may
        /// add or change entries without affecting other callers, but each read allocates a new
        /// one. The default string comparer is ordinal and case-sensitive, so lookups must match
        /// key casing exactly, including the one key here that starts with a capital letter. Index
        /// initializers assign through the indexer, so a repeated key would not throw and the later
        /// value would win.
        /// </summary>
        public static Dictionary<string, string> Configs => new Dictionary<string, string>
        {
            ["msServerBindURL"] = "https://+:443",
            ["msWebBasePath"] = "/Connect",
            ["ms_listenTo_pa_port"] = "4649",
            ["ms_listenTo_cluster_port"] = "4651",
            ["oauthServerName"] = "DratavoConnectManagementServer",
            ["oauthCallBackUrlImplicit"] = "https://+:443/Connect/api/oauth/callback/implicit",
            ["oauthCallBackUrlCode"] = "https://+:443/Connect/api/oauth/callback/code",
            ["oauthSuccessRedirect"] = "https://localhost:443/Connect/#/administration/system-management/service-configuration",
            ["dratavoXsightTicketAssignee"] = "",
            ["dratavoXsightTicketMethod"] = "chat",
            ["dratavoXsightTicketStatus"] = "open",
            ["dratavoXsightTicketDeviceIds"] = "",
            ["oAuthTokenLifetimeSeconds"] = "1200",
            ["oAuthRefreshTokenMaxPerUser"] = "100",
            ["oAuthAccessTokenIdentityLifetimeSeconds"] = "14400",
            ["inactivityTimeoutDuration"] = "180000",
            ["pongTimeoutDuration"] = "60000",
            ["licenseCheckTaskFrequencyInDays"] = "1",
            ["licenseCheckTaskHourOfDay"] = "8",
            ["notificationServiceAddress"] = "https://notificationservice.vendor.example/",
            ["userFeedbackEmail"] = "support@vendor.example",
            ["emailTimeoutSeconds"] = "60",
            ["reportRowLimit"] = "100000",
            ["corsAllowedOrigins"] = "",
            ["networkInventorySearchPaTimeout"] = "20000",
            ["networkInventoryPingTimeoutPerHost"] = "3000",
            ["networkInventoryPingNetworkTimeout"] = "6000",
            ["networkInventoryMaxIPsPerPA"] = "1024",
            ["networkInventoryParallelPingsPerPA"] = "10",
            ["deviceConnectionStatusTaskFrequencyInMinutes"] = "3",
            ["enablePrintingOfPaStatistics"] = "true",
            ["paStatisticsPrintingInterval"] = "3600000",
            ["certifiedDevicesFile"] = "../../../CertifiedDevices/CertifiedDeviceList.xml",
            ["deviceImagesDir"] = "../../../DeviceImages",
            ["ProtocolBaseDir"] = "../../../ProtocolDefinitions/",
            ["semanticConvertersBaseDir"] = "../../../SemanticConverters/",
            ["semanticInterpretersBaseDir"] = "../../../SemanticInterpreters/",
            ["semanticModelsBaseDir"] = "../../../SemanticModels/",
            ["semanticModelFileExtension"] = "*.mdl",
            ["deviceViewsBaseDir"] = "../../../DeviceViews/",
            ["deviceViewsFileExtension"] = "dvs",
            ["propertyRendererDefinitionsBaseDir"] = "../../../PropertyRendererDefinitions/",
            ["propertyRendererDefinitionsFileExtension"] = "*.xml",
            ["translationsBaseDir"] = "../../../Translations/",
            ["canvasesBaseDir"] = "../../../Canvases/",
            ["certificateAutoRenewalScheduleHourOfDay"] = "0",
            ["certificateAutoRenewalGenerationDayOffset"] = "1",
            ["certificateAutoRenewalParallelRenew"] = "10",
            ["certificateAutoDeployBatchSize"] = "500",
            ["certificateAutoDeployDeployMs"] = "60000",
            ["certificateAutoDeployDaysToRetry"] = "30",
            ["userPermissionsCacheTimeSeconds"] = "10",
            ["maxHistoricalDataDBInsertQueueSize"] = "20000",
            ["tePaIncomingProcessingTasksPerCore"] = "2",
            ["fileStoreRootCertificatePeriodicRetryTimeSeconds"] = "60",
            ["cloudLinkCertRenewJobFrequencyDays"] = "7",
            ["cloudLinkCertRenewDaysBefore"] = "30",
            ["maxDevicesPerQuery"] = "10000",
            ["deviceAssignmentDeviceThreshold"] = "20000",
            ["firmwareInterpretMaxBytes"] = "2000",
            ["ruleRepeatsLimit"] = "3",
            ["ruleRepeatsQueueSize"] = "100"
        };
    }
}
