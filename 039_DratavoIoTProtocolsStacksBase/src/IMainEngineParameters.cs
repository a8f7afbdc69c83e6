/*
 * Read-only startup settings for the agent: the management server list, certificate locations and
 * password, adapter type, component id, statistics interval, file cache limits, timeouts,
 * telemetry settings and one-time init settings.
 */
namespace Dratavo.IoT.Protocols.Stacks.Base;

using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using Dratavo.IoT.Telemetry;

/// <summary>
/// prepares and handles configuration of IoT MDM agent,
/// collects all the parameters from configs, args or both
/// </summary>
public interface IMainEngineParameters
{
    IManagementServerInfoCollection ManagementServersCollection { get; }

    string CaCertificatePath { get; }

    string CertificatePath { get; }

    string CertificatePassword { get; }

    string PaType { get; }

    int StatisticsPrintingInterval { get; }

    string ComponentId { get; }
    /// <summary>
    /// The three file cache values are byte counts, and the last three settings carry their units,
    /// minutes or seconds, in their names.
    /// </summary>
    long FileCacheSizeLimitInBytes { get; }

    long FileCacheMinSizeInBytes { get; }

    long FileCacheMinFreeSystemMemoryInBytes { get; }

    int MinimumTransportTimeoutInMs { get; }

    int MessageExpirationCleanupIntervalSeconds { get; }

    TelemetrySettings TelemetrySettings { get; }

    OneTimeInitSettings OneTimeInitSettings { get; }

    int FileStoreHttpClientPoolConnectionLifetimeMinutes { get; }
    int FileStoreDownloadTimeoutSeconds { get; }
    int InstallerPackageDownloadTimeoutSeconds { get; }
}
