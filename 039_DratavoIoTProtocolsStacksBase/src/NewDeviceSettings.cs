/*
 * JSON-bound limits on new devices per interval and per message, with the interval in
 * milliseconds; Default holds the initial values 300, 100 and 3000.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Base;

public class NewDeviceSettings
{
    public static NewDeviceSettings Default { get; } = new();

    [JsonPropertyName("maxNumDevicesPerInterval")]
    public int MaxNumDevicesPerInterval { get; set; } = 300;

    [JsonPropertyName("maxNumDevicesPerMessage")]
    public int MaxNumDevicesPerMessage { get; set; } = 100;

    [JsonPropertyName("intervalMs")]
    public int IntervalMilliseconds { get; set; } = 3000;
}
