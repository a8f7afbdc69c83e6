using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common;

/// <summary>
/// Links a device-generated request id to the device that issued it.
/// </summary>
public class RequestDeviceIdMap
{
    /// <summary>
    /// Device-generated monotonically increasing revision number
    /// </summary>
    [JsonPropertyName("requestId")]
    public uint RequestId { get; set; }

    /// <summary>
    /// Device's unique device id
    /// </summary>
    [JsonPropertyName("deviceId")]
    public string DeviceId { get; set; }
}
