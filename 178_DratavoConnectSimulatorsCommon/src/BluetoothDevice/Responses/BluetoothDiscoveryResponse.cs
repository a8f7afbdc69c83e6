using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice.Responses;

/// <summary>
/// Base object for all bluetooth device discovery responses.
/// </summary>
public class BluetoothDiscoveryResponse
{
    /// <summary>
    /// Response to all request.
    /// </summary>
    [JsonPropertyName("value")]
    public JsonNode Value { get; set; }
    
    /// <summary>
    /// Response to all request.
    /// </summary>
    [JsonPropertyName("success")]
    public bool Success { get; set; }
}
