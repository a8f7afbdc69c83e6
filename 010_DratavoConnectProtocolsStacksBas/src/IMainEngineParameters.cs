/*
 * Read-only startup parameters for the main engine: server and print server collections,
 * certificate paths and password, identity strings, file cache limits, timeouts, and optional
 * telemetry and one-time init settings.
 */
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Protocols.Stacks.Base;

public interface IMainEngineParameters
{
    IServerInfoCollection ServersCollection { get; }

    IServerInfoCollection PrintServersCollection { get; }

    string? CaCertificatePath { get; }

    string? CertificatePath { get; }

    string? CertificatePassword { get; }

    string? PaType { get; }

    string? PaPurpose { get; }

    /// <summary>
    /// Gets the interval in milliseconds for printing performance statistics.
    /// </summary>
    /// <value>
    /// The interval in milliseconds at which statistics are printed.
    /// </value>
    int StatisticsPrintingInterval { get; }

    string? ComponentId { get; }

    /// <summary>
    /// The cache sizes are long byte counts, so limits above 2 GB fit.
    /// </summary>
    long FileCacheSizeLimitInBytes { get; }

    long FileCacheMinSizeInBytes { get; }

    long FileCacheMinFreeSystemMemoryInBytes { get; }

    /// <summary>
    /// The unit of each value is given by its name's suffix: Ms, Seconds or Minutes.
    /// </summary>
    int MinimumTransportTimeoutInMs { get; }

    int MessageExpirationCleanupIntervalSeconds { get; }

    TelemetrySettings? TelemetrySettings { get; }

    OneTimeInitSettings? OneTimeInitSettings { get; }

    int FileStoreHttpClientPoolConnectionLifetimeMinutes { get; }

    int FileStoreDownloadTimeoutSeconds { get; }

    int InstallerPackageDownloadTimeoutSeconds { get; }
}
