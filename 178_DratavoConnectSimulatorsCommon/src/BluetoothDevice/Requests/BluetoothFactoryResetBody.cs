using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice.Requests;

/// <summary>
/// The reset type and group are free strings and no values are checked here.
/// </summary>
public class BluetoothFactoryResetBody
{
    /// <summary>
    /// Reset type.
    /// </summary>
    [JsonPropertyName("resetType")]
    public string ResetType { get; set; }
    
    /// <summary>
    /// Reset group.
    /// </summary>
    [JsonPropertyName("resetGroup")]
    public string ResetGroup { get; set; }
    
    /// <summary>
    /// Wait set time before send response.
    /// </summary>
    [JsonPropertyName("timeout")]
    public TimeoutBody Timeout { get; set; }
}
