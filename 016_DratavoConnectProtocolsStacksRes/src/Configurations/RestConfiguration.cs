using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Common.ApiRateLimit;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.PrintServer.Common.LanguageConverter;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Configurations;

/// <summary>
/// Overall configuration for the REST Protocol Engine
/// (populated from AppSettings)
/// </summary>
public class RestConfiguration : BaseConfiguration, IRestMainEngineParameters
{
    /// <summary>
    /// Gets or sets WHR (here) UrlAddress
    /// </summary>
    [ConfigurationKeyName("whr_url")]
    [Required]
    public string WhrAddr { get; set; } = "https://+:5551/";

    /// <summary>
    /// Gets or sets path to the certificate .cer file for HTTPS
    /// </summary>
    [ConfigurationKeyName("whrCert")]
    [Required]
    public string WhrCertificatePath { get; set; }

    /// <summary>
    /// Gets or sets path to the certificate key .crypt file for HTTPS
    /// </summary>
    [ConfigurationKeyName("whrCertPasswordSecured")]
    [Required]
    public string WhrCertificatePasswordSecured { get; set; }

    /// <summary>
    /// Gets or sets the password of the certificate for HTTPS
    /// </summary>
    public string WhrCertificatePassword { get; set; }

    /// <inheritdoc />
    [Required]
    [ConfigurationKeyName("token_refresh_window_seconds")]
    public int TokenRefreshWindowSeconds { get; set; } = 30;

    /// <summary>
    /// Maximum number of simultaneous connections for each protocol handler
    /// </summary>
    [Required]
    [ConfigurationKeyName("numberOfConcurrentConnections")]
    public int? NumberOfConcurrentConnections { get; set; }

    /// <summary>
    /// Gets or sets the default HTTP request timeout in seconds for the shared <see cref="System.Net.Http.HttpClient"/>.
    /// </summary>
    [Required]
    [ConfigurationKeyName("httpClientTimeoutSeconds")]
    public int HttpClientTimeoutSeconds { get; set; } = 300;

    /// <summary>
    /// Defaults to true when the key is absent from configuration.
    /// </summary>
    [Required]
    [ConfigurationKeyName("usePInvokeForArp")]
    public bool UsePInvokeForArp { get; set; } = true;

    /// <summary>
    /// Initialized so the property is not null when the section is absent; binding fills this
    /// instance.
    /// </summary>
    [ConfigurationKeyName("bulkActionSettings")]
    public RestBulkActionSettings BulkActionSettings { get; set; } = new RestBulkActionSettings();

    /// <summary>
    /// Unlike the sibling settings this has no initializer, so it is null when the picPeriodicJob
    /// section is missing.
    /// </summary>
    [ConfigurationKeyName("picPeriodicJob")]
    public PicPeriodicJobSettings PicPeriodicJob { get; set; }

    [ConfigurationKeyName("minThreadPoolMultiplier")]
    public int MinThreadPoolMultiplier { get; set; } = 5;

    [ConfigurationKeyName("maxThreadPoolMultiplier")]
    public int MaxThreadPoolMultiplier { get; set; } = 10;

    /// <summary>
    /// A fresh instance rather than FileDownloadFromDeviceSettings.Default, so binding does not
    /// write into the shared static.
    /// </summary>
    [ConfigurationKeyName("fileDownloadFromDevice")]
    public FileDownloadFromDeviceSettings FileDownloadFromDeviceSettings { get; set; } = new FileDownloadFromDeviceSettings();

    /// <summary>
    /// In seconds; defaults to 5.
    /// </summary>
    [ConfigurationKeyName("searchHikvisionTimeoutSeconds")]
    public int SearchHikvisionTimeoutSeconds { get; set; } = 5;

    /// <summary>
    /// Gets or sets the firmware update settings.
    /// </summary>
    [ConfigurationKeyName("firmwareUpdateSettings")]
    public FirmwareUpdateSettings FirmwareUpdateSettings { get; set; } = new FirmwareUpdateSettings();

    /// <summary>
    /// Gets or sets the API rate limiting configuration.
    /// </summary>
    [ConfigurationKeyName("apiRateLimit")]
    public RateLimitConfig ApiRateLimitConfig { get; set; }

    /// <summary>
    /// Gets or sets the TCP-over-REST printer connection settings.
    /// </summary>
    [ConfigurationKeyName("tcpConnectionSettings")]
    public TcpConnectionSettings TcpConnectionSettings { get; set; } = TcpConnectionSettings.Default;

    /// <summary>
    /// Gets or sets the language converter (Ghostscript PS↔PCL) configuration.
    /// </summary>
    [ConfigurationKeyName("languageConverterConfig")]
    public LanguageConverterConfig LanguageConverterConfig { get; set; } = LanguageConverterConfig.Default;

    /// <summary>
    /// Initialized so the property is not null when the newDeviceSettings section is absent.
    /// </summary>
    [ConfigurationKeyName("newDeviceSettings")]
    public NewDeviceSettings NewDeviceSettings { get; set; } = new NewDeviceSettings();
}
