using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Protocols.Utilities.PACommon.Configuration;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Protocols.Stacks.Base;

public class BaseConfiguration : BaseUpdatablePaConfiguration, IMainEngineParameters
{
    /// <summary>
    /// Required is enforced by validation in the initializer, which throws when this is absent.
    /// </summary>
    [ConfigurationKeyName("componentId"), Required]
    public string? ComponentId { get; set; }

    [ConfigurationKeyName("encryptionKeySecured"), Required]
    public string? EncryptionKeySecured { get; set; }

    [ConfigurationKeyName("encryptionCertificateFileName"), Required]
    public string? EncryptionCertificateFileName { get; set; }
    
    /// <summary>
    /// This property is used by the telemetry mechanism to identify a unique instantiation
    /// </summary>
    [ConfigurationKeyName("telemetrySettings")]
    public TelemetrySettings? TelemetrySettings { get; set; }

    [ConfigurationKeyName("oneTimeInitSettings")]
    public OneTimeInitSettings? OneTimeInitSettings { get; set; }

    /// <summary>
    /// Timeouts and intervals here are in milliseconds; 180000 is 3 minutes, 60000 is 1 minute,
    /// 300000 is 5 minutes.
    /// </summary>
    [Required]
    [ConfigurationKeyName("inactivity_timeout_duration")]
    public int InactivityTimeoutDuration { get; set; } = 180000;
    
    [Required]
    [ConfigurationKeyName("pong_timeout_duration")]
    public int PongTimeoutDuration { get; set; } = 60000;

    [Required]
    [ConfigurationKeyName("statisticsPrintingInterval")]
    public int StatisticsPrintingInterval { get; set; } = 300000;

    /// <summary>
    /// Maximum size of the file cache memory store
    /// </summary>
    [ConfigurationKeyName("fileCacheSizeLimitInBytes")]
    public long FileCacheSizeLimitInBytes { get; set; } = 1024L * 1024L * 1024L;

    /// <summary>
    /// Minimum size of a file that can be stored in memory. Files smaller than this are not stored in memory at all and each request will result in a new HttpClient request to the data store.
    /// </summary>
    [ConfigurationKeyName("fileCacheMinSizeInBytes")]
    public long FileCacheMinSizeInBytes { get; set; } = 10L * 1024L * 1024L; // 10 MB

    /// <summary>
    /// 800 MB expressed as 800 * 1024 * 1024 bytes.
    /// </summary>
    [ConfigurationKeyName("fileCacheMinFreeSystemMemoryInBytes")]
    public long FileCacheMinFreeSystemMemoryInBytes { get; set; } = 800L * 1024L * 1024L; // 800 MB

    [ConfigurationKeyName("minimumTransportTimeoutInMs")]
    public int MinimumTransportTimeoutInMs { get; set; } = 60000; // 1 minute

    /// <summary>
    /// In seconds; 300 is 5 minutes.
    /// </summary>
    [ConfigurationKeyName("messageExpirationCleanupIntervalSeconds")]
    public int MessageExpirationCleanupIntervalSeconds { get; set; } = 300;

    /// <summary>
    /// Lifetime of http client connections, recommended 2 times the file download timeout as configured in <seealso cref="FileStoreDownloadTimeoutSeconds"/>.
    /// </summary>
    [ConfigurationKeyName("fileStoreHttpClientPoolConnectionLifetimeMinutes")]
    public int FileStoreHttpClientPoolConnectionLifetimeMinutes { get; set; } = 120;

    [ConfigurationKeyName("fileStoreDownloadTimeoutSeconds")]
    public int FileStoreDownloadTimeoutSeconds { get; set; } = 100;

    /// <summary>
    /// In seconds; 5400 is 90 minutes.
    /// </summary>
    [ConfigurationKeyName("installerPackageDownloadTimeoutSeconds")]
    public int InstallerPackageDownloadTimeoutSeconds { get; set; } = 5400;

    /// <summary>
    /// Settings come from JSON configuration, not XML appsettings.
    /// </summary>
    public override bool UsingXmlAppSettingsConfig => false;

    #region Properties with Unique JSON required setting

    // For the configurations to be built in the ProtocolStack we have only endpoint ip and port available at deployment
    [ConfigurationKeyName("pa_connectTo_ms_ip")]
    [System.ComponentModel.DataAnnotations.Required]
    public override string MsAddrs { get; set; } = null!;

    [Required]
    [ConfigurationKeyName("pa_connectTo_ms_port")]
    public override string MsPorts { get; set; } = null!;

    [ConfigurationKeyName("pa_type")]
	[Required]
    public string PaType { get; set; } = null!;

    /// <summary>
    /// Optional; when absent no print-server address is configured.
    /// </summary>
    [ConfigurationKeyName("pa_connectTo_ps_ip")]
    public override string? PsAddrs { get; set; }

    [ConfigurationKeyName("pa_connectTo_ps_port")]
    public override string? PsPorts { get; set; }

    [ConfigurationKeyName("paPurpose")]
    public string? PaPurpose { get; set; }

    #endregion

    #region HTTPS communication configuration
    
    [ConfigurationKeyName("cert")]
    [Required] public string CertificatePath { get; set; } = null!;

    [Required]
    [ConfigurationKeyName("cacert")]
    public string CaCertificatePath { get; set; } = null!;

    [ConfigurationKeyName("certPasswordSecured")]
    [Required]
    public string CertificatePasswordSecured { get; set; } = null!;

    /// <summary>
    /// Not bound from configuration; filled by the initializer by decrypting
    /// CertificatePasswordSecured.
    /// </summary>
    public string? CertificatePassword { get; set; }

    #endregion

    #region IMainEngineParameters interface implementation

    /// <summary>
    /// Explicit interface members expose the collections filled by InitManagementServersList and
    /// InitPrintServersList.
    /// </summary>
    IServerInfoCollection IMainEngineParameters.ServersCollection => ServersCollection;
    IServerInfoCollection IMainEngineParameters.PrintServersCollection => PrintServersCollection;

    #endregion
}
