using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Common.ApiRateLimit;
using Dratavo.PrintServer.Common.LanguageConverter;

namespace Dratavo.Connect.Protocols.Stacks.Rest;

/// <summary>
/// The interface for  rest main engine parameters.
/// (providing the parameters via this interface helps make the code easier to unit test and reason about)
/// </summary>
internal interface IRestMainEngineParameters : IMainEngineParameters
{
    /// <summary>
    /// Gets WHR (here) UrlAddress
    /// </summary>
    string WhrAddr { get; }

    /// <summary>
    /// Gets path to the certificate .cer file for HTTPS
    /// </summary>
    string WhrCertificatePath { get; }

    /// <summary>
    /// Gets the password of the certificate for HTTPS
    /// </summary>
    string WhrCertificatePassword { get; }

    /// <summary>
    /// Gets the seconds before token expiry at which the authentication pipeline
    /// proactively refreshes the token.
    /// </summary>
    int TokenRefreshWindowSeconds { get; }

    /// <summary>
    /// Gets number of simultaneous connections for each protocol
    /// </summary>
    int? NumberOfConcurrentConnections { get; }

    /// <summary>
    /// Gets the default HTTP request timeout (seconds) for shared <see cref="System.Net.Http.HttpClient"/> instances.
    /// </summary>
    int HttpClientTimeoutSeconds { get; }
    
    /// <summary>
    /// RestConfiguration defaults this to true.
    /// </summary>
    bool UsePInvokeForArp { get; }

    /// <summary>
    /// Not null by default in RestConfiguration. Batches default to at most 1000 devices or 1500 ms
    /// of accumulation.
    /// </summary>
    RestBulkActionSettings BulkActionSettings { get; }

    /// <summary>
    /// May be null, because RestConfiguration has no default for it when the section is absent.
    /// </summary>
    PicPeriodicJobSettings PicPeriodicJob { get; }

    /// <summary>
    /// Gets thread pool min threads multiplier value
    /// </summary>
    int MinThreadPoolMultiplier { get; }

    /// <summary>
    /// Gets threadpool max threads multiplier value
    /// </summary>
    int MaxThreadPoolMultiplier { get; }

    /// <summary>
    /// RestConfiguration supplies its own instance, separate from
    /// FileDownloadFromDeviceSettings.Default.
    /// </summary>
    FileDownloadFromDeviceSettings FileDownloadFromDeviceSettings { get; }

    /// <summary>
    /// In seconds; RestConfiguration defaults this to 5.
    /// </summary>
    int SearchHikvisionTimeoutSeconds { get; }

    /// <summary>
    /// Gets the firmware update settings.
    /// </summary>
    FirmwareUpdateSettings FirmwareUpdateSettings { get; }

    /// <summary>
    /// Gets the API rate limiting configuration.
    /// </summary>
    RateLimitConfig ApiRateLimitConfig { get; }

    /// <summary>
    /// Gets the TCP-over-REST printer connection settings.
    /// </summary>
    TcpConnectionSettings TcpConnectionSettings { get; }

    /// <summary>
    /// Gets the language converter configuration.
    /// </summary>
    LanguageConverterConfig LanguageConverterConfig { get; }

    /// <summary>
    /// RestConfiguration defaults this to a new instance.
    /// </summary>
    NewDeviceSettings NewDeviceSettings { get; }
}
