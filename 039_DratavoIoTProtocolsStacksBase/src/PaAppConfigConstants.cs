/*
 * Shared names for the protocol adapters: an enum of common parser object names, an enum of
 * outgoing message kinds, and string keys for reading settings from the application configuration.
 */
namespace Dratavo.IoT.Protocols.Stacks.Base;

/// <summary>
/// None is the first member, so the default value of this enum is None.
/// </summary>
public enum CommonParserObjectNames
{
    None,
    Input,
    Settings,
    ClusterSettings,
    StateObject,
}

/// <summary>
/// Describes all the concrete protocol adapters can return, depending on cappId.
/// </summary>
public enum PAToMSMessageType
{
    /// <summary>
    /// The statistics service tags the timings and sizes of responses and alerts with one of these
    /// members.
    /// </summary>
    SuccessResponse,
    ErrorResponse,
    Alert,
}

/// <summary>
/// Contains all application configuration manager keys that the protocol adapters use.
/// </summary>
public static class PaAppConfigConstants
{
    /// <summary>
    /// A port number rather than a key; every other member of this class is a configuration key
    /// name.
    /// </summary>
    public const int DefaultWhrPort = 5551;
    public const string ComponentId = "componentId";
    public const string EncryptionKeySecured = "encryptionKeySecured";
    public const string EncryptionCertificateFileName = "encryptionCertificateFileName";
    /// <summary>
    /// Keys are matched by their exact text, and the styles differ. This key and the tenant_id and
    /// whr_url keys use underscores, while most others are camelCase.
    /// </summary>
    public const string PaType = "pa_type";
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
    public const string MessageExpirationCleanupIntervalSeconds =
        "messageExpirationCleanupIntervalSeconds";

    public const string TelemetrySettings = "telemetrySettings";

    public const string OneTimeInitSettings = "oneTimeInitSettings";

    public const string OverridePaName = "overridePaName";

    public const string FileStoreHttpClientPoolConnectionLifetimeMinutes = "fileStoreHttpClientPoolConnectionLifetimeMinutes";
    public const string FileStoreDownloadTimeoutSeconds = "fileStoreDownloadTimeoutSeconds";

    public const string InstallerPackageDownloadTimeoutSeconds =
        "installerPackageDownloadTimeoutSeconds";

    /// <summary>
    /// These four keys sit apart from the certificate keys above; the certificate and its password
    /// here each have a key of their own.
    /// </summary>
    public const string TenantIdKey = "tenant_id";
    public const string WhrUrlKey = "whr_url";
    public const string WhrCertKey = "whrCert";
    public const string WhrCertPasswordSecuredKey = "whrCertPasswordSecured";
}
