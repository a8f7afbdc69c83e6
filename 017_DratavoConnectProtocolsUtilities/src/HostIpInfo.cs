/*
 * Groups a host's IPv4 address with its subnet mask and the network and broadcast addresses
 * derived from them.
 */
using System.Net;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class HostIpInfo
    {
        public IPAddress HostIpAddress { get; set; }
        public IPAddress SubnetMask { get; set; }
        public IPAddress NetworkAddress { get; set; }
        public IPAddress BroadcastAddress { get; set; }
    }
}
