/*
 * NTP, LPD and FTP service options. None has a JsonPropertyName attribute, so the JSON keys follow
 * the property names under the serializer's naming policy.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class NTPSettings
    {
        public bool NetNtpEnable { get; set; } = true;
        public string NetNtpServer { get; set; } = "time.google.com";
        public bool NetNtpError { get; set; } = false;
        public bool NetLpdEnable { get; set; } = true;
        public bool NetLpdDns { get; set; } = true;
        public bool NetFtpEnable { get; set; } = false;
        public int NetFtpTimeout { get; set; } = 60;
    }
}
