using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice.Responses;

/// <summary>
/// Base object for all bluetooth device webhook responses.
/// </summary>
public class BluetoothWebhookResponse
{
    /// <summary>
    /// Response to webhook register.
    /// </summary>
    [JsonPropertyName("aepDmWebhookSubscriberId")]
    public string AepDmWebhookSubscriberId { get; set; }
    
    /// <summary>
    /// Response to webhook request.
    /// </summary>
    [JsonPropertyName("success")]
    public bool Success { get; set; }
}
