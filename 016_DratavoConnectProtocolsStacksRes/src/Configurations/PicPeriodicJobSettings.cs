using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Configurations;

/// <summary>
/// Settings for the PIC Periodic job. JobPeriodSec 3600 means one run per hour. The nullable flags
/// stay null when their keys are absent.
/// </summary>
public class PicPeriodicJobSettings
{
    /// <summary>
    /// RestConfiguration.PicPeriodicJob has no initializer and stays null when its section is
    /// absent.
    /// </summary>
    public static PicPeriodicJobSettings Default { get; } = new();

    /// <summary>
    /// List of protocol ids, separated by "|".
    /// </summary>
    public string ProtocolsToProcess { get; set; }

    /// <summary>
    /// Period (in seconds) for activating the PIC Periodic job.
    /// </summary>
    public int JobPeriodSec { get; set; } = 3600;

    /// <summary>
    /// Maximum number of mqtt connections opening while running the PIC Periodic job.
    /// </summary>
    public int MaxConcurrentConnections { get; set; } = 5;

    /// <summary>
    /// Indicates whether to deactivate the whole PIC Periodic job or not.
    /// </summary>
    public bool? Deactivated { get; set; }

    /// <summary>
    /// Indicates whether to trigger the PIC Periodic job immediately after the application is started.
    /// </summary>
    public bool? Debug { get; set; }

    /// <summary>
    /// PIC Periodic job – Interval between the start of each discovery step,
    /// used to limit concurrent connection usage. (default: 300s / 5 min)
    /// </summary>
    public int DiscoveryStepDelaySec { get; set; } = 300;
}
