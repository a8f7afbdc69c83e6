/*
 * Broader interface configuration: ARP options, active and selection mode, then LAN FQDN, IP mode
 * and addressing, three port numbers and proxy settings. No attribute renames these properties, so
 * their names double as JSON keys under the serializer's naming policy.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class NetworkConfiguration
    {
        public bool NetArpExtra { get; set; } = false;
        public string NetSelectMode { get; set; } = "Auto";
        public int NetArpPeriod { get; set; } = 30;
        public bool NetActive { get; set; } = true;
        
        // LAN Configuration
        public bool NetLanFqdnEnabled { get; set; } = false;
        public string NetLanFqdn { get; set; } = "printer.local";
        /// <summary>
        /// The IP mode defaults to DHCP while NetLanIp and the other addressing fields still carry
        /// static values. Both are serialized, and this class does not choose between them.
        /// </summary>
        public string NetLanIpMode { get; set; } = "DHCP";
        public string NetLanIp { get; set; } = "192.168.1.100";
        public string NetLanNetmask { get; set; } = "255.255.255.0";
        public string NetLanGateway { get; set; } = "192.168.1.1";
        public string NetLanDns { get; set; } = "8.8.8.8";
        public bool NetLanOpt12Enabled { get; set; } = false;
        /// <summary>
        /// Three independent port slots, each a plain int with no check for range or duplicates.
        /// </summary>
        public int NetLanPort1 { get; set; } = 9100;
        public int NetLanPort2 { get; set; } = 515;
        public int NetLanPort3 { get; set; } = 631;
        public bool NetLanPortQueue { get; set; } = false;
        public bool NetLanLegacy { get; set; } = false;
        public bool NetLanProxyEnabled { get; set; } = false;
        public string NetLanProxyServer { get; set; } = "";
        public string NetLanProxyNoProxy { get; set; } = "";
    }
}
