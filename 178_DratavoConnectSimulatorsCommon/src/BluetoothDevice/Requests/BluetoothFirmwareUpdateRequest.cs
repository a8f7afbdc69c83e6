using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice.Requests;

/// <summary>
/// A firmware update needs only the content URL and an optional timeout.
/// </summary>
public class BluetoothFirmwareUpdateRequest
{
    /// <summary>
    /// Update data url.
    /// </summary>
    [JsonPropertyName("contentUrl")]
    public Uri ContentUrl { get; set; }
    
    /// <summary>
    /// Wait set time before send response.
    /// </summary>
    [JsonPropertyName("timeout")]
    public TimeoutBody Timeout { get; set; }
}
