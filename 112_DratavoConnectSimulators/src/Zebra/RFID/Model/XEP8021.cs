/*
 * JSON model of 802.1X settings whose initializers default to TLS, no inner authentication and a
 * named client certificate. These defaults stay whenever a payload omits the property.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Zebra.RFID.Model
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
