using System.Text.Json.Serialization;

namespace Dratavo.IoT.Common;

/// <summary>
/// Pairs a numeric request id with a device id, serialized as "requestId" and "deviceId".
/// </summary>
public class RequestDeviceIdMap
{
    [JsonPropertyName("requestId")]
    public uint RequestId { get; set; }

    [JsonPropertyName("deviceId")]
    public string DeviceId { get; set; }
}
