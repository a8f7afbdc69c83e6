/*
 * Key strings for looking up application configuration values, plus the default WHR port 5551.
 * Many constants share a name with an IMainEngineParameters property, such as
 * StatisticsPrintingInterval or FileCacheSizeLimitInBytes. The key values mix snake_case, as in
 * pa_type, with camelCase, as in paPurpose, so each key must match its stored name exactly rather
 * than be built from a pattern.
 */
namespace Dratavo.Connect.Protocols.Stacks.Base;

public static class PaAppConfigConstants
{
    public const int DefaultWhrPort = 5551;

    public const string ComponentId = "componentId";

    public const string EncryptionKeySecured = "encryptionKeySecured";
    
    public const string EncryptionCertificateFileName = "encryptionCertificateFileName";

    public const string PaType = "pa_type";

    public const string PaPurpose = "paPurpose";

    /// <summary>
    /// The certificate keys are the short strings cert and cacert rather than the constant names.
    /// </summary>
    public const string CertificatePath = "cert";

    public const string CaCertificatePath = "cacert";

    public const string CertificatePasswordSecured = "certPasswordSecured";

    public const string CaCertificatePasswordSecured = "caCertPasswordSecured";

    public const string InactivityTimeoutDuration = "inactivity_timeout_duration";

    public const string PongTimeoutDuration = "pong_timeout_duration";
    
    public const string StatisticsPrintingInterval = "statisticsPrintingInterval";
    
    public const string FileCacheSizeLimitInBytes = "fileCacheSizeLimitInBytes";
    
    public const string FileCacheMinSizeInBytes = "fileCacheMinSizeInBytes";
    
    public const string FileCacheMinFreeSystemMemoryInBytes = "fileCacheMinFreeSystemMemoryInBytes";
    
    public const string MinimumTransportTimeoutInMs = "minimumTransportTimeoutInMs";
    
    public const string MessageExpirationCleanupIntervalSeconds = "messageExpirationCleanupIntervalSeconds";

    public const string TelemetrySettings = "telemetrySettings";

    public const string OneTimeInitSettings = "oneTimeInitSettings";

    public const string OverridePaName = "overridePaName";

    public const string FileStoreHttpClientPoolConnectionLifetimeMinutes = "fileStoreHttpClientPoolConnectionLifetimeMinutes";
    
    public const string FileStoreDownloadTimeoutSeconds = "fileStoreDownloadTimeoutSeconds";
    
    public const string InstallerPackageDownloadTimeoutSeconds = "installerPackageDownloadTimeoutSeconds";

    // WHR configuration
    public const string TenantIdKey = "tenant_id";

    /// <summary>
    /// Only the WHR constants end in Key; tenant_id and whr_url are snake_case while the two
    /// whrCert keys are camelCase.
    /// </summary>
    public const string WhrUrlKey = "whr_url";

    public const string WhrCertKey = "whrCert";

    public const string WhrCertPasswordSecuredKey = "whrCertPasswordSecured";
}
