using Dratavo.Connect.Common.Definitions.FileStoreModels;

namespace Dratavo.Connect.FileStoreService.Options;

/// <summary>
/// The "AppSettings" section: ComponentId comes from the settings file, the rest from the
/// ApplicationConfigs table (see FileStoreOptionsDefault), DekSecured from DataEncryptionKeys.
/// </summary>
public class FileStoreOptions
{
    public string ComponentId { get; set; }
    public string HostName { get; set; }
    public int PortHttps { get; set; } = FileStoreCommonConstants.DefaultHttpsPort;
    public int PortHttp { get; set; } = FileStoreCommonConstants.DefaultHttpPort;
    /// <summary>
    /// Kestrel keep-alive timeout in seconds.
    /// </summary>
    public int KeepAlive { get; set; } = 130;
    /// <summary>
    /// Relative names are put under the Connect data folder (Paths.AddConnectRootIfMisssing).
    /// </summary>
    public string RootFolderName { get; set; } = FileStoreCommonConstants.RootFolderNameDefault;
    public string DekSecured { get; set; }
    public bool UseCertificateFromTrustStore { get; set; }
    public string HttpCertificateThumbprint { get; set; }
    public string HttpRootCertificateThumbprint { get; set; }
    public bool EnableFileCaching { get; set; }
    public long FileCacheSizeLimitInBytes { get; set; } = 512L * 1024 * 1024;
    public long FileCacheMinSizeInBytes { get; set; } = 64L * 1024 * 1024;
    public long FileCacheMinFreeSystemMemoryInBytes { get; set; } = 1024L * 1024 * 1024;
    /// <summary>
    /// Bandwidth cap of each upload or download stream in bytes per second; 0 means no cap.
    /// </summary>
    public long ThrottleBytesPerSecond { get; set; }
}
