/*
 * Binds the Bluetooth simulator subsection. The three availability counts have no initializer and
 * stay 0 when absent. The timing, cleanup and alert settings carry initializers, and those values
 * remain whenever their keys are missing.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Simulators.GenericThermal.Config;

public class BluetoothSimulatorConfig

{
    [ConfigurationKeyName("AvailabilityImmediateCount")]
    public int AvailabilityImmediateCount { get; set; }

    [ConfigurationKeyName("AvailabilityMiddleCount")]
    public int AvailabilityMiddleCount { get; set; }

    [ConfigurationKeyName("AvailabilityNeverCount")]
    public int AvailabilityNeverCount { get; set; }

    /// <summary>
    /// This default of 1 pairs with the default of 4 on AvailabilityMiddleMaxTime below; the binder
    /// replaces either one only if its key is present.
    /// </summary>
    [ConfigurationKeyName("AvailabilityMiddleMinTime")]
    public int AvailabilityMiddleMinTime { get; set; } = 1;

    [ConfigurationKeyName("AvailabilityMiddleMaxTime")]
    public int AvailabilityMiddleMaxTime { get; set; } = 4;

    [ConfigurationKeyName("AvailableActionsSleepTimeInSeconds")]
    public int AvailableActionsSleepTimeInSeconds { get; set; } = 10;

    [ConfigurationKeyName("SleepTimePerActionQueueInSeconds")]
    public int SleepTimePerActionQueueInSeconds { get; set; } = 10;

    [ConfigurationKeyName("QueueCleanupIntervalMinutes")]
    public int QueueCleanupIntervalMinutes { get; set; } = 60;

    /// <summary>
    /// 3600000 milliseconds is one hour (3600 s × 1000), and it is used when the key is absent.
    /// </summary>
    [ConfigurationKeyName("ConnectionStatusAlertsPeriodMilliseconds")]
    public int ConnectionStatusAlertsPeriodMilliseconds { get; set; } = 3600000;

    [ConfigurationKeyName("ConnectionStatusAlertsBucketSizeInPercentage")]
    public int ConnectionStatusAlertsBucketSizeInPercentage { get; set; } = 25;
}
