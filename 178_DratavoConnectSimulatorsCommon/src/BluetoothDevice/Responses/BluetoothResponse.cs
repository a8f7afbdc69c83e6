using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common.GenericSim;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice.Responses;

/// <summary>
/// Base object for all bluetooth device responses.
/// </summary>
public class BluetoothResponse
{
    /// <summary>
    /// Response to all request.
    /// </summary>
    [JsonPropertyName("value")]
    public GenericSim.Operation Value { get; set; }
    
    /// <summary>
    /// Response to all request.
    /// </summary>
    [JsonPropertyName("success")]
    public bool Success { get; set; }
    
    /// <summary>
    /// Response to all request.
    /// </summary>
    [JsonPropertyName("errorSource")]
    public int? ErrorSource { get; set; }
    
    /// <summary>
    /// Response to all request.
    /// </summary>
    [JsonPropertyName("errorCode")]
    public ErrorId? ErrorCode { get; set; }
    
    /// <summary>
    /// Response to device sent message.
    /// </summary>
    [JsonPropertyName("errorTimeoutSequence")]
    public string ErrorTimeoutSequence { get; set; }
    
    /// <summary>
    /// Response to all request.
    /// </summary>
    [JsonPropertyName("errorText")]
    public string ErrorText { get; set; }

    /// <summary>
    /// Returns null for a JSON null. ErrorCode turns into the GenericSim ErrorId, not the Telrivia
    /// one.
    /// </summary>
    public static BluetoothResponse FromJson(string data) => JsonSerializer.Deserialize<BluetoothResponse>(data, SerializerSettings.Settings);
    /// <summary>
    /// Serializes with the shared settings, so whether null error fields are written depends on
    /// those options.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
}
