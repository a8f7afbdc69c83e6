/*
 * Holds 802.1X authentication settings with attribute-defined JSON names. Defaults give TLS
 * authentication, no inner method and a preset certificate name.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Zebra.RFID.Model
{
    public class XEP8021
    {
        [JsonPropertyName("authentication")]
        public string Authentication { get; set; } = "tls";

        [JsonPropertyName("innerAuthentication")]
        public string InnerAuthentication { get; set; } = "none";

        [JsonPropertyName("certificate")]
        public string Certificate { get; set; } = "client45";
    }
}
