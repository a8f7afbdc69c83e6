using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice.Requests;

/// <summary>
/// Update may be null when the key is left out. Both sections of ChangeSettingsModel are optional
/// as well.
/// </summary>
public class ChangeSettingsRequest
{
    /// <summary>
    /// Config parameters for update.
    /// </summary>
    [JsonPropertyName("update")]
    public ChangeSettingsModel Update { get; set; }
    
    /// <summary>
    /// Wait set time before send response.
    /// </summary>
    [JsonPropertyName("timeout")]
    public TimeoutBody Timeout { get; set; }
}

/// <summary>
/// Printing and Interface are each null when their key is absent.
/// </summary>
public class ChangeSettingsModel
{
    /// <summary>
    /// Change printer specific parameters.
    /// </summary>
    [JsonPropertyName("printing")]
    public Printing Printing { get; set; }
    
    /// <summary>
    /// Change networking parameters.
    /// </summary>
    [JsonPropertyName("interface")]
    public Interface Interface { get; set; }
}
