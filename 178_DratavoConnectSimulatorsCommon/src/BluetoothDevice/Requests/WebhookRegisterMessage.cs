namespace Dratavo.Connect.Simulators.Common.BluetoothDevice.Requests;

/// <summary>
/// Register for device webhook request.
/// </summary>
public class WebhookRegisterMessage
{
    /// <summary>
    /// Has no JsonPropertyName attribute, so the key follows the serializer's naming policy.
    /// </summary>
    public string WebhookAccessCode { get; set; }
    
    public string WebhookUrl { get; set; }
}
