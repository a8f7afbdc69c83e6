/*
 * Holds, as constants, the setting keys, defaults and names that file store code shares. These
 * cover database connection settings, the host name, the HTTP and HTTPS ports with defaults of
 * 4650 and 4646, and the root folder with default "FileStore". They also cover certificate
 * thumbprints, a file description header name and the download route segment.
 */
namespace Dratavo.Connect.Common.Definitions.FileStoreModels;

public class FileStoreCommonConstants
{
    public const string DbServerName = "dbServerName";
    public const string DbUserId = "dbUserId";
    public const string UseWindowsIntegratedSecurity = "useWindowsIntegratedSecurity";
    public const string HostnameConfigName = "HostName"; 
    public const string HttpsPortConfigName = "PortHttps";
    public const string HttpPortConfigName = "PortHttp";
    public const string RootFolderConfigName = "RootFolderName";
    public const string UseCertificateFromTrustStore = "UseCertificateFromTrustStore";
    public const string HttpCertificateThumbprint = "HttpCertificateThumbprint";
    public const string HttpRootCertificateThumbprint = "HttpRootCertificateThumbprint";
    public const string FileStoreEncryptionCertConfigName = "CacheConfigSerialized";
    public const string RootFolderNameDefault = "FileStore";
    public const int DefaultHttpsPort = 4646;
    public const int DefaultHttpPort = 4650;

    public const string CustomFileDescriptionHeader = "X-File-Description";

    /// <summary>
    /// This is a static array rather than a const because C# arrays cannot be const. Its elements
    /// can still be reassigned by any code that reaches the field.
    /// </summary>
    public static string[] MigratedFromJsonFileToDb =
    [
        "sqlCommandTimeoutInSec",
        "KeepAlive",
        "minThreadPoolMultiplier",
        "maxThreadPoolMultiplier",
        "availableSystemMemoryThresholdPercent",
        "rateLimit",
        "TelemetrySettings"
    ];

    public const string DownloadUrl = "download";
}
