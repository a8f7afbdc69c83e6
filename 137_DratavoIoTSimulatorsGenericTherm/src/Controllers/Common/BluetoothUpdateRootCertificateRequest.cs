/*
 * Request body whose properties bind to lower-case JSON field names through System.Text.Json
 * attributes. The timeout field deserializes into a nested TimeoutBody object.
 */
using Dratavo.IoT.Simulators.Common.BluetoothDevice;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.GenericThermal.Controllers.Common;

public class BluetoothUpdateRootCertificateRequest
{
    [JsonPropertyName("certificate")]
    public string Certificate { get; set; }

    [JsonPropertyName("certificateHash")]
    public string CertificateHash { get; set; }

    [JsonPropertyName("certificateType")]
    public string CertificateType { get; set; }

    [JsonPropertyName("timeout")]
    public TimeoutBody Timeout { get; set; }
}
