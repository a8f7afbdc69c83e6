/*
 * JSON model of WPA3-Enterprise credentials. Its defaults describe TLS authentication with
 * MSCHAPv2 inner authentication, so an instance with nothing set still serializes every field.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Zebra.RFID.Model
{
    public class WPA3Enterprise
    {
        [JsonPropertyName("anonymousIdentity")]
        public string AnonymousIdentity { get; set; } = "test";

        [JsonPropertyName("authentication")]
        public string Authentication { get; set; } = "tls";

        [JsonPropertyName("identity")]
        public string Identity { get; set; } = "test";

        [JsonPropertyName("innerAuthentication")]
        public string InnerAuthentication { get; set; } = "mschapv2";

        [JsonPropertyName("protocol")]
        public string Protocol { get; set; } = "WPA3_Enterprise_CCMP";
    }
}
