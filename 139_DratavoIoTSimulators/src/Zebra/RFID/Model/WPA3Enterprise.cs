/*
 * Describes WPA3 Enterprise credentials for JSON serialization under camelCase names set by
 * attributes. Every property starts with a preset default, so a new instance already carries a
 * complete TLS-based profile.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Zebra.RFID.Model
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
