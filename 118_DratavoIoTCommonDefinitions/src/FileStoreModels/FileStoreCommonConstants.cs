/*
 * Gathers the file store service's configuration key names, their fallback values, a custom header
 * name and the download path segment, so separate models read the same strings.
 */
namespace Dratavo.IoT.Common.Definitions.FileStoreModels;

/// <summary>
/// Doesn't contain constants belonging to only one model/class.
/// </summary>
public class FileStoreCommonConstants
{
    /// <summary>
    /// Configuration key names grouped as moved from the JSON file to the database; the entries
    /// keep their mixed casing exactly as written, so a comparison against them sees each string as
    /// spelled here.
    /// </summary>
    public static string[] MigratedFromJsonFileToDb =
    [
        "sqlCommandTimeoutInSec",
        "KeepAlive",
        "minThreadPoolMultiplier",
        "maxThreadPoolMultiplier",
        "availableSystemMemoryThresholdPercent",
        "rateLimit",
        "TelemetrySettings",
    ];

    //FS-ServiceConfig: GeneralConfiguration
    public const string DbServerName = "dbServerName";
    public const string DbUserId = "dbUserId";
    public const string UseWindowsIntegratedSecurity = "useWindowsIntegratedSecurity";

    //FS-ServiceConfig: Settings
    public const string HostnameConfigName = "HostName";
    public const string HttpsPortConfigName = "PortHttps";
    public const string HttpPortConfigName = "PortHttp";
    public const string RootFolderConfigName = "RootFolderName";

    //FS-ServiceConfig: SecurityConfigurations
    public const string UseCertificateFromTrustStore = "UseCertificateFromTrustStore";
    public const string HttpCertificateThumbprint = "HttpCertificateThumbprint";
    public const string HttpRootCertificateThumbprint = "HttpRootCertificateThumbprint";

    //KMS setting Entry in FS-ServiceConfig
    public const string FileStoreEncryptionCertConfigName = "CacheConfigSerialized";

    //Defaults from FS-ServiceConfig
    public const string RootFolderNameDefault = "FileStore";
    public const int DefaultHttpsPort = 4646;
    public const int DefaultHttpPort = 4650;

    // constant for custom headers
    public const string CustomFileDescriptionHeader = "X-File-Description";

    /// <summary>
    /// FileStoreUrlParser looks for this segment as "download/" when extracting a token and as
    /// "/download/" when cutting a URL down to a relative path.
    /// </summary>
    public const string DownloadUrl = "download";
}
