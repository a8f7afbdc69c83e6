/*
 * Settings for NewDeviceNotifier, read from JSON by the given property names. By default it sends
 * at most 300 devices every 3000 ms, 100 per message, 30 seconds after registration.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Base;

public class NewDeviceSettings
{
    /// <summary>
    /// One shared instance with public setters, so a change through Default is seen by all its
    /// users.
    /// </summary>
    public static NewDeviceSettings Default { get; } = new();

    [JsonPropertyName("maxNumDevicesPerInterval")]
    public int MaxNumDevicesPerInterval { get; set; } = 300;

    [JsonPropertyName("maxNumDevicesPerMessage")]
    public int MaxNumDevicesPerMessage { get; set; } = 100;

    [JsonPropertyName("intervalMs")]
    public int IntervalMilliseconds { get; set; } = 3000;

    [JsonPropertyName("afterRegistrationDelaySeconds")]
    public int AfterRegistrationDelaySeconds { get; set; } = 30;

    [JsonPropertyName("bulkImportBatchSize")]
    public int BulkImportBatchSize { get; set; } = 5;
}
