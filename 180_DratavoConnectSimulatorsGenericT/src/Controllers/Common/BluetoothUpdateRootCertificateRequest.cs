/*
 * JSON request body whose System.Text.Json property names are fixed in camel case. Timeout is a
 * nested TimeoutBody from the common Bluetooth namespace, and fields absent from the JSON stay
 * null.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common.BluetoothDevice;

namespace Dratavo.Connect.Simulators.GenericThermal.Controllers.Common;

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
