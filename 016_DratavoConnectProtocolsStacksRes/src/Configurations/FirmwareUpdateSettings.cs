using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Configurations;

/// <summary>
/// Configuration settings for device firmware update requests.
/// </summary>
public class FirmwareUpdateSettings
{
    /// <summary>
    /// RestConfiguration creates its own instance, so values bound from firmwareUpdateSettings are
    /// not seen through this shared one.
    /// </summary>
    public static FirmwareUpdateSettings Default { get; } = new();

    /// <summary>
    /// Gets or sets the delay in seconds before the command executor starts polling the device
    /// for firmware update status.
    /// </summary>
    [ConfigurationKeyName("updateDelayCheckSeconds")]
    public int UpdateDelayCheckSeconds { get; set; } = 120;

    /// <summary>
    /// Gets or sets the number of seconds the command executor will keep polling a device
    /// for firmware update status before considering the update &quot;Wait time elapsed&quot; (failed).
    /// </summary>
    [ConfigurationKeyName("updateCheckTimeoutSeconds")]
    public int UpdateCheckTimeoutSeconds { get; set; } = 600;

    /// <summary>
    /// Gets or sets the interval in seconds between consecutive device status polling checks
    /// during a firmware update.
    /// </summary>
    [ConfigurationKeyName("updateCheckIntervalSeconds")]
    public int UpdateCheckIntervalSeconds { get; set; } = 60;

    /// <summary>
    /// Gets the total cap on seconds the TCP transport layer polls after a firmware update
    /// has been triggered. Computed from the backoff parameters.
    /// </summary>
    private int _tcpUpdateCheckTimeoutSecondsCache;
    /// <summary>
    /// Total TCP wait is the initial delay plus (MaxAttempts - 1) intervals, each interval
    /// multiplied by the backoff factor after it is added. With the defaults: 60 + 60 + 120 + 240 +
    /// 480 = 960 seconds.
    /// </summary>
    public int TcpUpdateCheckTimeoutSeconds
    {
        get
        {
            // Zero means not yet computed, so the value is fixed at the first read; set the TCP
            // parameters before anything reads it. A total of 0 is recomputed on every read.
            if (_tcpUpdateCheckTimeoutSecondsCache == 0)
            {
                double total = TcpUpdateDelayCheckSeconds;
                double interval = TcpUpdateCheckIntervalSeconds;
                // With MaxAttempts of 1 or less the loop does not run and the total is just the
                // delay.
                for (int attempt = 1; attempt < TcpUpdateCheckMaxAttempts; attempt++)
                {
                    total += interval;
                    interval *= TcpUpdateCheckBackoffFactor;
                }
                // Fractional seconds from a non-integer backoff factor are truncated.
                _tcpUpdateCheckTimeoutSecondsCache = (int)total;
            }
            return _tcpUpdateCheckTimeoutSecondsCache;
        }
    }

    /// <summary>
    /// Gets or sets the base delay in seconds before the first reconnect attempt after a
    /// firmware update is triggered over TCP. Subsequent intervals are multiplied by
    /// <see cref="TcpUpdateCheckBackoffFactor"/>.
    /// </summary>
    [ConfigurationKeyName("tcpUpdateDelayCheckSeconds")]
    public int TcpUpdateDelayCheckSeconds { get; set; } = 60;

    /// <summary>
    /// Gets or sets the initial interval in seconds between consecutive TCP reconnect attempts
    /// after a firmware update has been triggered.
    /// </summary>
    [ConfigurationKeyName("tcpUpdateCheckIntervalSeconds")]
    public int TcpUpdateCheckIntervalSeconds { get; set; } = 60;

    /// <summary>
    /// Gets or sets the exponential backoff multiplier applied to the reconnect interval
    /// after each failed TCP reconnect attempt following a firmware update.
    /// </summary>
    [ConfigurationKeyName("tcpUpdateCheckBackoffFactor")]
    public double TcpUpdateCheckBackoffFactor { get; set; } = 2.0;

    /// <summary>
    /// Gets or sets the maximum number of reconnect attempts the TCP transport layer makes
    /// after a firmware update is triggered before declaring the device unreachable.
    /// </summary>
    [ConfigurationKeyName("tcpUpdateCheckMaxAttempts")]
    public int TcpUpdateCheckMaxAttempts { get; set; } = 5;

    /// <summary>
    /// Gets or sets the maximum allowed firmware file upload size in bytes.
    /// </summary>
    [ConfigurationKeyName("tcpMaxPushFileSizeBytes")]
    public long TcpMaxPushFileSizeBytes { get; set; } = 104857600L;
}
