using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice.Requests;

/// <summary>
/// The three URLs are Uri values, so a relative or malformed URL string fails when the request is
/// deserialized.
/// </summary>
public class BluetoothCertificateUpdateRequest
{
    /// <summary>
    /// Url to string value.
    /// </summary>
    [JsonPropertyName("rootCertificateUrl")]
    public Uri RootCertificateUrl { get; set; }

    /// <summary>
    /// Url string value.
    /// </summary>
    [JsonPropertyName("clientCertificateUrl")]
    public Uri ClientCertificateUrl { get; set; }
    
    /// <summary>
    /// Url string value.
    /// </summary>
    [JsonPropertyName("privateKeyUrl")]
    public Uri PrivateKeyUrl { get; set; }
    
    /// <summary>
    /// Wait set time before send response.
    /// </summary>
    [JsonPropertyName("timeout")]
    public TimeoutBody Timeout { get; set; }
}
