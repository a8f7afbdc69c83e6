using Microsoft.Extensions.Configuration;

namespace Dratavo.IoT.Protocols.Stacks.Rest;

/// <summary>
/// Timings for polling a device after a firmware update, bound from configuration.
/// </summary>
public class FirmwareUpdateSettings
{
    /// <summary>
    /// Seconds to delay software/firmware update check until device rebooted for update
    /// </summary>
    [ConfigurationKeyName("updateDelayCheckSeconds")]
    public int UpdateDelayCheckSeconds { get; set; } = 120;

    /// <summary>
    /// Seconds to check for software/firmware update completion until timeout
    /// </summary>
    [ConfigurationKeyName("updateCheckTimeoutSeconds")]
    public int UpdateCheckTimeoutSeconds { get; set; } = 10 * 60;

    /// <summary>
    /// Seconds to wait between checks for software/firmware update completion
    /// </summary>
    [ConfigurationKeyName("updateCheckIntervalSeconds")]
    public int UpdateCheckIntervalSeconds { get; set; } = 60;

    public FirmwareUpdateSettings()
    {
    }

    public static FirmwareUpdateSettings Default { get; } = new FirmwareUpdateSettings();
}
